using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Each SI-Card punched at the station is taken off the entries it is allocated to in this
    /// event, as Deallocate All SI-Cards does for every card: its punch and download links go, the
    /// punches and downloads themselves stay as unidentified data, and the entries stay.
    /// </summary>
    public class PunchDeallocateCardsView : SerialPortReaderView<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Newest first, since the view opened.
        /// </summary>
        private List<string[]> history;
        private GridNoData grid;

        public PunchDeallocateCardsView(SiTiming application, View parentView)
            : base(application, parentView, false, false, true, null, null)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            this.history = new List<string[]>();
            this.grid = new GridNoData(this, 3);
            this.grid.setColumnWidths(80, 300, 150);
            this.grid.SetTitles("SI-Card", "Entry", "Result");
        }

        public override string GetName()
        {
            return "Punch Deallocate SI-Cards";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            this.history.Clear();
            this.DisplayHistory();
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            return HardwareIncorrect.AutoSendCheck(masterConfig);
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            Reader.WaitForAutosend();
        }

        protected override void CheckForData()
        {
            PunchData punchData = Reader.GetNextPunch();
            if (punchData != null)
            {
                // Cards allocated since the view opened must be found too.
                DataTableCacheRefresh();
                this.Deallocate(punchData.CardNumber);
            }
        }

        private void Deallocate(int cardNumber)
        {
            SiCard[] siCards = EntryEvent.GetByCardNumber(this.DataTableCacheGet.Event, cardNumber);
            if (siCards.Length == 0)
            {
                this.AddToHistory(cardNumber, string.Empty, "Not allocated");
                return;
            }
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                foreach (SiCard siCard in siCards)
                {
                    // Punch and download links go before the card that owns them.
                    foreach (SiCardNonDownloadPunch punch in siCard.PunchesNonDownload(true))
                    {
                        punch.Delete(transaction, false);
                    }
                    foreach (SiCardDownload download in siCard.Downloads(true))
                    {
                        download.Delete(transaction, false);
                    }
                    siCard.Delete(transaction, false);
                }
            }, delegate
            {
                foreach (SiCard siCard in siCards)
                {
                    this.AddToHistory(cardNumber, siCard.EntryEvent.RecordRepresentationLong, "Deallocated");
                }
            });
        }

        private void AddToHistory(int cardNumber, string entry, string result)
        {
            this.history.Insert(0, new string[] { cardNumber.ToString(), entry, result });
            this.DisplayHistory();
        }

        private void DisplayHistory()
        {
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            foreach (string[] row in this.history)
            {
                rows.Add(new GridNoData.GridNoDataRow(row));
            }
            this.grid.SetData(rows.ToArray());
        }
    }
}
