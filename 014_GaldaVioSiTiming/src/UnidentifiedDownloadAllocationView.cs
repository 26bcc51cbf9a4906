using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Lists the downloads no entry has claimed and allocates each one to the SI-Card use it should
    /// belong to, for example once its card has been given to an entry after the download.
    /// Downloads with no matching card use stay unidentified.
    /// </summary>
    public class UnidentifiedDownloadAllocationView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        private Button allocate;
        private GridNoData grid;
        private LogWindowReportable log;

        public UnidentifiedDownloadAllocationView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.allocate = new Button(this);
            this.allocate.Text = "Allocate";
            this.allocate.SetImage("Action.gif");
            this.allocate.ClickDelegate = this.Allocate;

            this.grid = new GridNoData(this, 4);
            this.grid.setColumnWidths(80, 100, 100, 300);
            this.grid.SetTitles("SI-Card", "Download", "Status", "Allocate to");

            this.log = new LogWindowReportable(this);
        }

        public override string GetName()
        {
            return "Unidentified Download Allocation";
        }

        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            // The view is hidden for events that take no downloads.
            if (this.DataTableCacheGet.Event.NumberDownloads == NumberDownloads.Zero)
            {
                canShow = false;
            }
            return canShow;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The log is cleared on opening, so it only shows reports from this visit.
            this.log.Clear();
            this.Refresh();
        }

        public void Refresh()
        {
            Event eventObj = this.DataTableCacheGet.Event;
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            foreach (Download download in Download.GetUnidentified(eventObj))
            {
                // The grid uses the same lookup as AllocateDownloads. "Allocate to" therefore
                // shows where Allocate will put each download, and a blank means it will be
                // skipped.
                SiCard siCard = SiCardDownload.SiCardShouldBe(download);
                rows.Add(new GridNoData.GridNoDataRow(
                    download.CardNumber.ToString(),
                    download.RDOPunch == null ? string.Empty : eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, download.RDOPunch.CalculatedTimeOfDay, false),
                    CommonFunctions.FormatEnumName(download.DownloadStatus.ToString()),
                    siCard == null ? string.Empty : siCard.EntryEvent.RecordRepresentationLong));
            }
            this.grid.SetData(rows.ToArray());
        }

        private void Allocate()
        {
            this.Application.ShowQuestion("Allocate unidentified downloads to their SI-Card uses?", delegate
            {
                this.log.ShowReport(this.AllocateDownloads());
                // The grid is reloaded after allocating so that it reflects the links just saved.
                this.Refresh();
            }, null);
        }

        /// <summary>
        /// Each download is linked in its own transaction, so one failure does not stop the others.
        /// </summary>
        private ProcessingResultWithCount AllocateDownloads()
        {
            Event eventObj = this.DataTableCacheGet.Event;
            ProcessingResultWithCount result = new ProcessingResultWithCount(this.Application, this.GetName(),
                ProcessingResultWithCount.CountType.Processed, ProcessingResultWithCount.CountType.Skipped, ProcessingResultWithCount.CountType.Failed);
            foreach (Download download in Download.GetUnidentified(eventObj))
            {
                SiCard siCard = SiCardDownload.SiCardShouldBe(download);
                // With no matching card use the download is counted as skipped and stays
                // unidentified.
                if (siCard == null)
                {
                    result.AddProcessed(ProcessingResultWithCount.CountType.Skipped);
                    continue;
                }
                eventObj.Database.RunTransaction(delegate(DataTransaction transaction)
                {
                    // The link and the punch redistribution share one transaction, so a failure in
                    // FindPunches also undoes the link.
                    new SiCardDownload(siCard, download).Save(transaction, false, false);
                    // With card reuse, punches are shared out again across the card's uses.
                    if (eventObj.AllowCardReuse)
                    {
                        siCard.FindPunches(transaction);
                    }
                }, delegate
                {
                    result.AddProcessed(ProcessingResultWithCount.CountType.Processed);
                }, delegate(Exception e)
                {
                    // The failure is recorded and counted, and the loop goes on with the next
                    // download.
                    result.AddError(e);
                    result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                });
            }
            return result;
        }
    }
}
