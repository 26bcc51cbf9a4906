/*
 * Imports additional per-entry manual values from a CSV or Excel file. Rows are keyed by bib
 * number or by SI-Card number, as chosen in a drop-down whose options depend on the event. Each
 * non-empty row must resolve to exactly one entry that has a class, and that lies on the selected
 * course when one is chosen. Every selected manual-value column is then parsed, checked against
 * its choice list, and either replaces the existing value or is added to it. Entries that change
 * are saved in a database transaction. Classes that need coordinated complex-scoring recalculation
 * are recalculated once, after all rows, and the outcome is shown in the log window.
 */
using OfficeOpenXml.Style;
using System;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase.ManualValue;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class ImportManualValuesView : ImportExportManualValuesViewBase, IReadFileView
    {
        ReadCsvOrExcelControl importFile;
        /// <summary>
        /// True means the key column holds bib numbers, false means SI-Card numbers.
        /// </summary>
        DropDownList<bool> loadByBibNumber;
        LogWindowReportable logWindow;
        /// <summary>
        /// True means existing values are replaced, false means the imported value is added to the
        /// existing one.
        /// </summary>
        DropDownList<bool> replace;
        public ImportManualValuesView(SiTiming application, View parentView) :
			base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
            importFile = new ReadCsvOrExcelControl(this);
            loadByBibNumber = new DropDownList<bool>(this);
            loadByBibNumber.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            loadByBibNumber.Label = "Key Used in File";
            replace = new DropDownList<bool>(this);
            replace.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            replace.Label = "Existing Values are";
            Button importButton = new Button(this);
            importButton.SetAction(WinAction.ReadFile);
            logWindow = new LogWindowReportable(this);
        }

		public override string GetName()
		{
			return "Import Additional Values";
		}

        /// <summary>
        /// The bib-number option is offered only when the event uses bib numbers, and it is then
        /// listed first. The SI-Card option is always present.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event eventEvent = DataTableCacheGet<Event>();
            List<DropDownList<bool>.DropDownListData> bibOptions = new List<DropDownList<bool>.DropDownListData>();
            if (eventEvent.BibNumberApplies(false))
            {
                bibOptions.Add(new DropDownList<bool>.DropDownListData(EntryEvent.BibNumberTypeLabel(eventEvent, false), true));
            }
            bibOptions.Add(new DropDownList<bool>.DropDownListData("SI-Card", false));
            loadByBibNumber.Data = bibOptions.ToArray();
            RefreshReplaceOptions();
            importFile.Configure();
        }

        /// <summary>
        /// The replace options depend on which manual values are selected, so they are rebuilt
        /// whenever that selection changes.
        /// </summary>
        protected override void ChangeManualValue()
        {
            base.ChangeManualValue();
            RefreshReplaceOptions();
        }

        /// <summary>
        /// "Added To" is offered only when exactly one manual value is selected and it supports
        /// mathematics. With two or more values, or a non-numeric one, "Replaced" is the only
        /// choice.
        /// </summary>
        private void RefreshReplaceOptions()
        {
            List<DropDownList<bool>.DropDownListData> options = new List<DropDownList<bool>.DropDownListData>();
            options.Add(new DropDownList<bool>.DropDownListData("Replaced", true));
            if (manualValuePrototype.Value.Length == 1 && manualValuePrototype.Value[0].MathematicsPossible())
            {
                options.Add(new DropDownList<bool>.DropDownListData("Added To", false));
            }
            replace.Data = options.ToArray();
        }

        public void ReadFile()
        {
            if (ValidateView())
            {
                // Nothing is read unless the user confirms the question.
                Application.ShowQuestion("Import the file?", delegate
                {
                    // Prototypes are captured here, and their count fixes how many field columns
                    // the reader expects.
                    var prototypes = manualValuePrototype.Value;
                    var columns = new Columns(prototypes.Length, descriptions.Value);
                    CSV reader = null;
                    try
                    {
                        // If the file cannot be read, the exception is logged, reader stays null
                        // and the import is abandoned.
                        reader = CSV.Read(importFile.Value, columns.NumberColumns, true, columns.KeyColumnsForErrors);
                    }
                    catch (Exception ex)
                    {
                        Application.LogException(ex);
                    }
                    if (reader != null)
                    {
                        var result = new ProcessingResultWithCount(Application, GetName(), ProcessingResultWithCount.CountType.Added, ProcessingResultWithCount.CountType.Updated, ProcessingResultWithCount.CountType.Unchanged);
                        Application.BackgroundProcess("Importing", delegate
                        {
                            Event eventEvent = DataTableCacheGet<Event>();
                            var classesForCoordinatedRecalc = new List<Class>();
                            // Keyed by prototype index. Only prototypes with ChoiceValues get an
                            // entry, and the other columns accept any value their type can parse.
                            var choices = new Dictionary<int, List<string>>();
                            for (var p = 0; p < prototypes.Length; p++)
                            {
                                if (prototypes[p].ChoiceValues != null)
                                {
                                    choices.Add(p, new List<string>(prototypes[p].ChoiceValues));
                                }
                            }
                            foreach (var row in reader.Rows)
                            {
                                // Empty lines are skipped and are not counted in the result.
                                if (CSV.IsLineEmpty(row)) continue;
                                var rowResult = ProcessingResultWithCount.CountType.Unchanged;
                                var isValid = true;
                                var number = 0;
                                // A bib key is only checked for being non-empty here, while an
                                // SI-Card key must parse as a card number. Rows failing this check
                                // record an error and are never counted as processed.
                                if (loadByBibNumber.Value)
                                {
                                    if (string.IsNullOrEmpty(row.Contents[columns.Key.Number]))
                                    {
                                        isValid = false;
                                        result.AddError("Blank bib number: " + row.Contents[columns.Key.Number], row);
                                    }
                                }
                                else
                                {
                                    if (!CardNumber.TryParse(row.Contents[columns.Key.Number], out number))
                                    {
                                        isValid = false;
                                        result.AddError("SI-Card " + row.Contents[columns.Key.Number] + " is not valid.", row);
                                    }
                                }
                                if (isValid)
                                {
                                    EntryEvent[] entries;
                                    if (loadByBibNumber.Value)
                                    {
                                        entries = EntryEvent.FindByBibNumber(eventEvent, row.Contents[columns.Key.Number]);
                                    }
                                    else
                                    {
                                        // One card can have several cross-references to the same
                                        // entry, so duplicates are removed. Otherwise a single
                                        // entry would be reported as "More than one entry".
                                        var entryList = new List<EntryEvent>();
                                        foreach (var xref in EntryEvent.GetByCardNumber(eventEvent, number))
                                        {
                                            if (!entryList.Contains(xref.EntryEvent))
                                            {
                                                entryList.Add(xref.EntryEvent);
                                            }
                                        }
                                        entries = entryList.ToArray();
                                    }
                                    // Lookup errors leave rowResult as Unchanged, and the row is
                                    // still counted once as processed.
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
                                        var saveMainValuesCount = 0;
                                        var overwrittenCount = 0;
                                        for (var p = 0; p < prototypes.Length; p++)
                                        {
                                            ManualValueTable combainable;
                                            // Each prototype says whether its value belongs to the
                                            // entry-event or to the underlying entry.
                                            if (prototypes[p].IsEntryEvent)
                                            {
                                                combainable = entries[0];
                                            }
                                            else
                                            {
                                                combainable = entries[0].Entry;
                                            }
                                            IManualValue fieldValue = null;
                                            var valueString = row.Contents[columns.Fields.GetColumn(p, 0).Number];
                                            var valueCanBeLoaded = true;
                                            // A blank cell leaves fieldValue null. In replace mode
                                            // that clears any existing value; in add mode, or when
                                            // no value exists yet, it changes nothing.
                                            if (!string.IsNullOrEmpty(valueString))
                                            {
                                                fieldValue = prototypes[p].CreateManualValue();
                                                if (descriptions.Value)
                                                {
                                                    fieldValue.Description = row.Contents[columns.Fields.GetColumn(p, 1).Number];
                                                }
                                                // A value is rejected if it fails to parse, or if
                                                // the prototype has a choice list that does not
                                                // contain the raw string. Only this field is
                                                // skipped, and the row's other fields are still
                                                // processed.
                                                if (!fieldValue.TrySetStringValue(eventEvent, valueString, true) || (choices.ContainsKey(p) && !choices[p].Contains(valueString)))
                                                {
                                                    result.AddError("Invalid value: " + valueString, row);
                                                    valueCanBeLoaded = false;
                                                }
                                                else if (fieldValue.ValueIsNullEquivalent)
                                                {
                                                    fieldValue = null;
                                                }
                                            }
                                            if (valueCanBeLoaded)
                                            {
                                                IManualValue current;
                                                // For example, in a row with two prototypes, one new
                                                // value with no existing one and one replacing a
                                                // current value give saveMainValuesCount 1 and
                                                // overwrittenCount 1. The row is then reported as
                                                // Updated.
                                                if ((current = combainable.GetManualValue(prototypes[p].Name)) == null)
                                                {
                                                    if (fieldValue != null)
                                                    {
                                                        saveMainValuesCount++;
                                                        combainable.AddManualValue(fieldValue);
                                                    }
                                                }
                                                else
                                                {
                                                    if (!replace.Value)
                                                    {
                                                        if (fieldValue != null)
                                                        {
                                                            // In add mode, the new value is combined with the
                                                            // current one and the combined value replaces it.
                                                            fieldValue.Add(current);
                                                            overwrittenCount++;
                                                            combainable.RemoveManualValue(current);
                                                            combainable.AddManualValue(fieldValue);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // In replace mode an existing value is counted as
                                                        // overwritten even when the cell is blank and the
                                                        // value is only removed.
                                                        overwrittenCount++;
                                                        combainable.RemoveManualValue(current);
                                                        if (fieldValue != null)
                                                        {
                                                            combainable.AddManualValue(fieldValue);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Nothing is saved for a row unless some value was added
                                        // or overwritten. When something changed, the entry and
                                        // the entry-event are saved together in one transaction.
                                        if (saveMainValuesCount > 0 || overwrittenCount > 0)
                                        {
                                            Application.Database.RunTransaction(delegate (DataTransaction transaction)
                                                {
                                                    entries[0].Entry.Save(transaction);
                                                    entries[0].Save(transaction);
                                                },
                                                () =>
                                                {
                                                    // The success callback sets rowResult to Added only
                                                    // when no existing value was touched, and to Updated
                                                    // otherwise.
                                                    if (overwrittenCount == 0)
                                                    {
                                                        rowResult = ProcessingResultWithCount.CountType.Added;
                                                    }
                                                    else
                                                    {
                                                        rowResult = ProcessingResultWithCount.CountType.Updated;
                                                    }
                                                    // Each class needing coordinated recalculation is
                                                    // collected once here, then recalculated after every
                                                    // row is processed.
                                                    if (entries[0].ResultCalculationError == EntryEvent.ResultCalculationErrorType.ComplexScoringCoordinationRequired && !classesForCoordinatedRecalc.Contains(entries[0].Class))
                                                    {
                                                        classesForCoordinatedRecalc.Add(entries[0].Class);
                                                    }
                                                },
                                                delegate (Exception e)
                                                {
                                                    // On failure, the exception is logged and recorded
                                                    // against the row, and rowResult stays Unchanged.
                                                    Application.LogExceptionNonVocal(e);
                                                    result.AddError(e, row);
                                                });
                                        }
                                    }
                                    result.AddProcessed(rowResult);
                                }
                            }
                            if (classesForCoordinatedRecalc.Count > 0)
                            {
                                foreach (var classCritical in classesForCoordinatedRecalc)
                                {
                                    // Errors raised during recalculation are added to the same
                                    // import report.
                                    classCritical.Recalc(result.AddError);
                                }
                            }
                        }, delegate
                        {
                            // The report, with its counts and per-row errors, is shown once the
                            // background import finishes.
                            logWindow.ShowReport(result);
                        }, Application.LogException);
                    }
                }, null);
            }
        }
    }
}
