using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Reads start times allocated elsewhere from a CSV or Excel file with a title row and two
    /// columns: the entry's bib number (its SI-Card number when the event has no bib numbers) and
    /// the start time of day. Each row is saved in its own transaction, as the relay gaffles import
    /// does.
    /// </summary>
    public class ImportAllocatedStartTimesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
    {
        private ReadCsvOrExcelControl readCsvOrExcelControl;
        private LogWindowReportable log;

        public ImportAllocatedStartTimesView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.readCsvOrExcelControl = new ReadCsvOrExcelControl(this);

            Button button = new Button(this);
            button.SetAction(WinAction.ReadFile);

            this.log = new LogWindowReportable(this);
        }

        public override string GetName()
        {
            return "Import Allocated Start Times";
        }

        protected override bool CanShowView()
        {
            bool ok = base.CanShowView();
            if (!this.DataTableCacheGet.Event.UseAllocatedStartTimes)
            {
                ok = false;
            }
            return ok;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            this.readCsvOrExcelControl.Configure();
        }

        public void ReadFile()
        {
            if (this.ValidateView())
            {
                this.Application.ShowQuestion("Import allocated start times?", delegate()
                {
                    this.log.ShowReport(this.ImportStartTimes(this.readCsvOrExcelControl.Value));
                }, null);
            }
        }

        private ProcessingResultWithCount ImportStartTimes(CSV.CsvOrExcelDetails fileDetails)
        {
            Event eventObj = this.DataTableCacheGet.Event;
            bool byBibNumber = eventObj.BibNumberApplies(false);
            ProcessingResultWithCount result = new ProcessingResultWithCount(this.Application, this.GetName(),
                ProcessingResultWithCount.CountType.Updated, ProcessingResultWithCount.CountType.Errors);

            foreach (CSV.Row csvRow in CSV.Read(fileDetails, 2).Rows)
            {
                if (CSV.IsLineEmpty(csvRow))
                {
                    continue;
                }

                EntryEvent[] entries = this.FindEntries(eventObj, byBibNumber, csvRow.Contents[0]);
                if (entries.Length != 1)
                {
                    result.AddError((entries.Length == 0 ? "Cannot find entry: " : "More than one entry: ") + csvRow.Contents[0], csvRow);
                    result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                    continue;
                }

                System.TimeSpan? startTime = ImportExportCSVMiscellaneous.ParseTimeOfDay(eventObj, csvRow.Contents[1]);
                if (startTime == null)
                {
                    result.AddError("Cannot read start time: " + csvRow.Contents[1], csvRow);
                    result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                    continue;
                }

                EntryEvent entryEvent = entries[0];
                eventObj.Database.RunTransaction(delegate(DataTransaction transaction)
                {
                    entryEvent.AllocatedStartTime = startTime.Value;
                    entryEvent.Save(transaction);
                }, delegate
                {
                    result.AddProcessed(ProcessingResultWithCount.CountType.Updated);
                }, delegate(System.Exception e)
                {
                    result.AddError(e, csvRow);
                    result.AddProcessed(ProcessingResultWithCount.CountType.Errors);
                });
            }

            return result;
        }

        private EntryEvent[] FindEntries(Event eventObj, bool byBibNumber, string key)
        {
            if (byBibNumber)
            {
                return EntryEvent.GetByBibNumber(eventObj, key);
            }
            List<EntryEvent> entries = new List<EntryEvent>();
            int cardNumber;
            if (int.TryParse(key, out cardNumber))
            {
                foreach (SiCard siCard in EntryEvent.GetByCardNumber(eventObj, cardNumber))
                {
                    if (!entries.Contains(siCard.EntryEvent))
                    {
                        entries.Add(siCard.EntryEvent);
                    }
                }
            }
            return entries.ToArray();
        }
    }
}
