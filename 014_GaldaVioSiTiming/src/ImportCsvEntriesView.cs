/*
 * Imports entries from a CSV or XLSX file into an event, built on ImportEntriesViewBase. This
 * class adds a file reader control and a column-order choice. The base class calls ImportEvent
 * with an entry event key and an import mode, and the import itself is handed to
 * ImportExportCSVEntries using the chosen order and the reader's value.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportCsvEntriesView : ImportEntriesViewBase
    {
        private ReadCsvOrExcelControl readCsvOrExcelControl;
        private DropDownList<ImportExportCSVEntries.ColumnOrder> columnOrder;

        public ImportCsvEntriesView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

         protected override void DelayedBuild()
        {
            // The format-change warning is created but not kept, since this view never changes it.
            Application.CreateFileFormatChangedWarning(this, new Date(2024, 1, 1), true);

            #region Initialise Controls

            this.readCsvOrExcelControl = new ReadCsvOrExcelControl(this);
            this.columnOrder = new DropDownList<ImportExportCSVEntries.ColumnOrder>(this);
            this.columnOrder.Label = "Column Order";
            this.columnOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            #endregion

            // The base build runs after this view's own controls have been created.
            base.DelayedBuild();
        }

        protected override Action[] Actions
        {
            get
            {
                // Adds one sample file per supported layout to the inherited actions.
                return new System.Collections.Generic.List<Action>(base.Actions) {
        Application.ShowSampleFile("SiTimingEntriesSolos.csv", "SiTiming Entries Solos"),
        Application.ShowSampleFile("SiTimingEntriesPair.csv", "SiTiming Entries Pairs"),
        Application.ShowSampleFile("SiTimingEntriesEntryNameAndCompetitorNames.csv", "SiTiming Entries Entry Name and Competitor Names"), 
        Application.ShowSampleFile("SiTimingEntriesEntryNameOnly.csv", "SiTiming Entries Entry Name Only")}.ToArray();
            }
        }

        public override string GetName()
        {
            return "Import CSV/XLSX Entries";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // The column orders offered depend on the current event, so the list is filled when
            // the view opens rather than at build time.
            columnOrder.SetDataDirect(ImportExportCSVEntries.ColumnOrdersApplicable(DataTableCacheGet.Event));
            this.readCsvOrExcelControl.Configure();
        }

        protected override ProcessingResultWithCount ImportEvent(EntryEventKey entryEventKey, EntriesImportModeExtended modeExtended)
        {
            // The column order and the file contents are read at import time, not stored earlier.
            return ImportExportCSVEntries.ImportEntries(Application, entryEventKey, this.columnOrder.Value, modeExtended, this.readCsvOrExcelControl.Value);
        }
    }
}
