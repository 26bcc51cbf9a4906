using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Shows the entry's splits and adds a missing one: a manual punch at the chosen control and
    /// time is put on the download of the entry's SI-Card (a manual download is made when it has
    /// none), as copied punches are, so the result is worked out again with it.
    /// </summary>
    public class EditSplitsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>
    {
        private GridNoData splits;
        private DropDownList<ControlMaster> control;
        private TextBoxTime timeOfDay;

        public EditSplitsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.splits = new GridNoData(this, 7);
            this.splits.setColumnWidths(60, 60, 120, 60, 80, 100, 120);
            this.splits.SetTitles("Number", "Code", "Description", "Leg", "Elapsed", "Time of Day", string.Empty);
            this.splits.setColumnRightAlign(3, true);
            this.splits.setColumnRightAlign(4, true);
            this.splits.setColumnRightAlign(5, true);

            LayoutPanel row = new LayoutPanel(this, true);
            this.control = new DropDownList<ControlMaster>(row);
            this.control.Label = "Control";
            this.control.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.control.Required = true;
            this.timeOfDay = new TextBoxTime(row);
            this.timeOfDay.Label = "Time of Day";
            this.timeOfDay.Required = true;
            Button add = new Button(row);
            add.Text = "Add Split";
            add.SetImage("Save.gif");
            add.ClickDelegate = this.AddSplit;
        }

        public override string GetName()
        {
            return "Edit Splits";
        }

        /// <summary>
        /// The punch goes on one card's download, so the entry needs exactly one SI-Card.
        /// </summary>
        protected override bool CanShowView()
        {
            bool can = base.CanShowView();
            if (this.DataTableCacheGet.EntryEvent.SiCards.Length != 1)
            {
                can = false;
            }
            return can;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event eventObj = this.DataTableCacheGet.EntryEvent.Event;
            List<DropDownList<ControlMaster>.DropDownListData> data = new List<DropDownList<ControlMaster>.DropDownListData>();
            foreach (ControlMaster controlMaster in eventObj.ControlMasters)
            {
                // A punch needs a code and mode, taken from the first station.
                if (controlMaster.Stations.Length > 0)
                {
                    data.Add(new DropDownList<ControlMaster>.DropDownListData(eventObj.ControlNamingModel.ControlMasterNameLong(controlMaster), controlMaster));
                }
            }
            this.control.Data = data.ToArray();
            this.timeOfDay.Clear();
            this.ShowSplits();
        }

        private void ShowSplits()
        {
            EntryEvent entryEvent = this.DataTableCacheGet.EntryEvent;
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            if (entryEvent.GotResultData)
            {
                foreach (StoredSplit split in entryEvent.Result.Splits)
                {
                    rows.Add(new GridNoData.GridNoDataRow(new string[] {
                        split.PublishedSequence,
                        split.PublishedCode,
                        split.ControlNameLong,
                        entryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Leg),
                        entryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Elapsed),
                        entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, false),
                        split.Error }, StoredResultHelper.SplitTextColour(split), null));
                }
            }
            this.splits.SetData(rows.ToArray());
        }

        private void AddSplit()
        {
            if (this.ValidateView())
            {
                RunTransactionShowError(this.AddSplitTransaction, this.ShowSplits);
            }
        }

        private void AddSplitTransaction(DataTransaction transaction)
        {
            EntryEvent entryEvent = this.DataTableCacheGet.EntryEvent;
            SiCard siCard = entryEvent.SiCards[0];
            ControlMaster controlMaster = this.control.Value;

            SiCardDownload[] siCardDownloads = siCard.Downloads(false);
            SiCardDownload siCardDownload;
            if (siCardDownloads.Length > 0)
            {
                // The latest download of the card takes the punch.
                siCardDownload = siCardDownloads[siCardDownloads.Length - 1];
            }
            else
            {
                // A manual readout starts as NoData with no punches, saved before the link.
                Download manualDownload = new Download(entryEvent.Event, new DownloadData(siCard.CardNumber, PunchDataStatus.NoData, false));
                manualDownload.SaveAndPunches(transaction);
                siCardDownload = new SiCardDownload(siCard, manualDownload);
            }

            PunchData punchData = new PunchData(siCard.CardNumber, new PunchDateTime(this.timeOfDay.Value.Value, entryEvent.Event.Date),
                controlMaster.Stations[0].ControlCode, controlMaster.Stations[0].StationMode);
            // A NoData status marks the punch as entered by hand.
            punchData.PunchStatus = PunchDataStatus.NoData;
            Download download = siCardDownload.Download;
            new DownloadPunch(download, punchData);
            download.SaveAndPunches(transaction);
            siCardDownload.Save(transaction, false, false);

            if (entryEvent.Event.AllowCardReuse)
            {
                siCard.FindPunches(transaction);
            }
        }
    }
}
