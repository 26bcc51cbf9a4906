/*
 * Shared base for the modify forms of a combined event entry, where the data cache already holds
 * the Entry being edited. On open, each active event control shows the entry's existing entry
 * event for its key. Validation and save questions pass that entry to the controls. Save updates
 * the entry in a transaction, passes each entry event removed by the update to the subclass hook
 * DeletedEntryEvent, and then closes the view.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
namespace GaldaVio.SiTiming
{
    public abstract class ModifyCombinedEventEntryViewBase<T> : AddModifyCombinedEventEntryViewBase<T>, ISaveView where T : DataTableCacheGetEventAndEntry
    {
        // CONSTRUCTOR

        public ModifyCombinedEventEntryViewBase(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        // IView Interface

        public override string GetName()
        {
            return "Modify Combined Event Entry";
        }

        // LOAD and CONTROL CHANGED

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Entry entry = DataTableCacheGet.Entry;
            // Becomes true only when an active control's entry event has result data and cards are
            // not allocated per entry. It is then passed for both flags of RefreshData.
            bool showResultAndFinishTime = false;

            foreach (EntryEventControl entryEventControl in entryEventControls)
            {
                if (entryEventControl.Active)
                {
                    // This is null when the entry has no entry event for this key, and ShowData
                    // still receives the null.
                    EntryEvent entryEvent = EntryEvent.GetForEntryMaster(entry, entryEventControl.EntryEventKey);
                    entryEventControl.ShowData(entry, entryEvent);
                    if (entryEvent != null)
                    {
                        if (!DataTableCacheGet.Entry.CombinedEvent.CardAllocation.PerEntry && entryEvent.GotResultData)
                        {
                            showResultAndFinishTime = true;
                        }
                    }
                }
            }

            entryMasterControl.RefreshData(entry, showResultAndFinishTime, showResultAndFinishTime);
        }

        // VALIDATE

        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            if (!entryMasterControl.Validate(DataTableCacheGet.Entry))
            {
                valid = false;
            }
            if (!EntryEventControl.Validate(this, DataTableCacheGet.Entry))
            {
                valid = false;
            }
            return valid;
        }

        // SAVE

        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                // concatenate questions
                System.Collections.Generic.List<MultipleQuestion> questions = new System.Collections.Generic.List<MultipleQuestion>(base.SaveQuestions);
                questions.AddRange(entryMasterControl.SaveQuestions(DataTableCacheGet.Entry));
                foreach (EntryEventControl entryEventControl in entryEventControls)
                {
                    if (entryEventControl.Active)
                    {
                        questions.AddRange(entryEventControl.SaveQuestions(DataTableCacheGet.Entry));
                    }
                }
                return questions.ToArray();
            }
        }

        public void Save()
        {
            // Assigned in the transaction delegate and read in the second delegate, which relies
            // on the first having set it.
            EntryEvent[] deletedEntryEvents = null;
            this.RunTransactionShowError(transaction =>
            {
                deletedEntryEvents = UpdateEntryMaster(transaction, DataTableCacheGet.Entry);
            },
            () =>
            {
                foreach (EntryEvent entryEvent in deletedEntryEvents)
                {
                    DeletedEntryEvent(entryEvent);
                }
                Application.CloseView();
            });
        }

        protected abstract void DeletedEntryEvent(EntryEvent entryEvent);
    }
}
