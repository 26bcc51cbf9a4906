/*
 * Removes every SI-card allocation from the entries of the current event while keeping the entries
 * themselves. A single Delete button asks for confirmation, and the question gains a warning when
 * the event has already started. On confirmation, each entry that has cards is loaded into the
 * view's cache. Its cards, with their punches and downloads, are then deleted in a transaction for
 * that entry, and the cache items are removed again. Successes, failures and errors are tallied
 * and shown in the log window.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class DeallocateAllSiCardsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Shows the tally that DeallocateAll builds once the run is over.
        /// </summary>
        private LogWindowReportable reportWindow;

        public DeallocateAllSiCardsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            var b = new Button(this);
            b.Text = "Delete";
            b.SetImage("Delete.gif");
            b.ClickDelegate = this.StartDelete;

            this.reportWindow = new LogWindowReportable(this);
        }

        public override string GetName()
        {
            return "Deallocate All SI-Cards";
        }

        private void StartDelete()
        {
            // The question, for example "Deallocate All SI-Cards?", gets a capitalised warning
            // appended when the event has started.
            string question = this.GetName() + "?";
            if (this.DataTableCacheGet.Event.EventStarted)
                question += " THE EVENT HAS STARTED!";

            this.Application.ShowSuperQuestion(CommonFunctions.FullDeleteQuestion(question), this.DeallocateAll, null);
        }

        private void DeallocateAll()
        {
            var result = new ProcessingResultWithCount();

            // Entries without cards are skipped, so they are counted neither as successful nor as
            // failed.
            foreach (var ee in EntryEvent.GetAllEntriesOnEvent(this.DataTableCacheGet.Event))
            {
                if (ee.SiCards.Length > 0)
                {
                    // Puts this entry and its entry event into the view's cache so that
                    // DeleteSiCardsFromEntry, which receives only the transaction, can read them.
                    // The returned items are removed from the cache after the transaction has run.
                    var set = DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(this, ee);

                    this.RunTransaction(
                        this.DeleteSiCardsFromEntry,
                        () => // OnSuccess
                        {
                            result.AddProcessed(ProcessingResultWithCount.CountType.Successful);
                        },
                        (e) => // OnFail
                        {
                            result.AddError(e);
                            result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                        });

                    foreach (var s in set)
                        s.RemoveFromCache();
                }
            }

            this.reportWindow.ShowReport(result);
        }

        private void DeleteSiCardsFromEntry(DataTransaction transaction)
        {
            // Reads the entry event that DeallocateAll placed in the cache for the current loop
            // step.
            var getEntryEvent = new DataTableCacheGetEntryEvent(this);

            // Don't delete entries, just the allocation on that Entry
            foreach (var c in getEntryEvent.EntryEvent.SiCards)
            {
                foreach (SiCardNonDownloadPunch p in c.PunchesNonDownload(true))
                {
                    p.Delete(transaction, false);
                }

                foreach (SiCardDownload d in c.Downloads(true))
                {
                    d.Delete(transaction, false);
                }

                // The card's punches and downloads are deleted before the card itself, all within
                // the same transaction.
                c.Delete(transaction, false);
            }
        }
    }
}
