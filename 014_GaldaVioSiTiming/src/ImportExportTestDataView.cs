/*
 * Two views move test timing data for the current event between a spreadsheet file and the
 * database, and both apply a time offset that the user enters. The import view reads a CSV or
 * Excel file, can delete existing data first, and shows the import's report in a log window. The
 * export view builds the data with the offset and saves it to a chosen .xlsx file, then confirms
 * with a message.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportTestDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
    {
        private TextBoxTime offset;
        private CheckBox deleteExisting;
        private ReadCsvOrExcelControl filename;
        private LogWindowReportable logWindow;

        public ImportTestDataView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.offset = new TextBoxTime(this);
            this.offset.Label = "Offset";

            this.deleteExisting = new CheckBox(this);
            this.deleteExisting.Text = "Delete existing data first?";

            this.filename = new ReadCsvOrExcelControl(this);
            
            var readFile = new Button(this);
            // The button carries the ReadFile action, and this view implements IReadFileView and
            // supplies the ReadFile method below.
            readFile.SetAction(WinAction.ReadFile);

            this.logWindow = new LogWindowReportable(this);
        }

        public override string GetName()
        {
            return "Import Test Data";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The option to delete existing data is ticked again on every open, whatever the user
            // chose last time.
            this.deleteExisting.Value = true;
            this.filename.Configure();
        }

        public void ReadFile()
        {
            // ImportFile does the import work and produces the outcome; this view only gathers the
            // inputs and shows the report that comes back.
            IReportable report = SiTimingBase.ImportExportCSVTestData.ImportFile(
                this.Application, 
                this.DataTableCacheGet.Event, 
                this.offset.Value.Value, 
                this.deleteExisting.Value, 
                this.filename.Value);

            this.logWindow.ShowReport(report);
        }
    }

    public class ExportTestDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private TextBoxTime offset;
        private TextBoxBrowseFile filename;

        public ExportTestDataView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.offset = new TextBoxTime(this);
            this.offset.Label = "Offset";

            this.filename = new TextBoxBrowseFile(this, false);
            this.filename.Label = "File";
            this.filename.SetFileExtension(new string[] { ".xlsx" });

            var writeFile = new Button(this);
            writeFile.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Export Test Data";
        }

        public void WriteFile()
        {
            var csv =
                SiTimingBase.ImportExportCSVTestData.ExportFile(
                    this.DataTableCacheGet.Event,
                    this.offset.Value.Value);

            // The single exported CSVPlus is passed to SaveExcelFile as a one-element array, at
            // the path chosen with the .xlsx filter.
            CSVPlus.SaveExcelFile(this.filename.Value, new CSVPlus[] { csv });

            this.Application.ShowMessage("File exported.");
        }
    }
}
