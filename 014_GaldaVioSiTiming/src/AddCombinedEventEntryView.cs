/*
 * Serves the add form for a combined event entry. On open, it blanks the entry master control and
 * every active per-event control. After a successful save it clears and blanks them again, so the
 * next entry can be keyed in without reopening the view. A card number entered on one event is
 * copied forward to later active event controls. Validation and save questions add the entry
 * master and per-event checks to those of the base view. Save writes a new Entry for the cached
 * combined event inside a transaction.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class AddCombinedEventEntryView : AddModifyCombinedEventEntryViewBase<DataTableCacheGetCombinedEvent>, ISaveView
    {
        // CONSTRUCTOR

        public AddCombinedEventEntryView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        // IView Interface

        public override string GetName()
        {
            return "Add Combined Event Entry";
        }

        // LOAD and CONTROL CHANGED

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            InitialiseControlsForAddNew();
        }

        /// <summary>
        /// Passing null as the entry shows empty fields. Save also calls this after clearing the
        /// view, so the form resets in place.
        /// </summary>
        private void InitialiseControlsForAddNew() // keep separate as used later
        {
            entryMasterControl.RefreshData(null, false, false);
            foreach (EntryEventControl entryEventControl in entryEventControls)
            {
                if (entryEventControl.Active)
                {
                    entryEventControl.ShowData(null, null);
                }
            }
        }

        // PROCESSING of CHANGES

        protected override void ChangeCardNumber(EntryEventKey entryEventKeyChangedOn, int compPtr, int cardPtr, int cardNumber)
        {
            // The flag turns true only once the control the change was made on has been passed, so
            // only controls after it in entryEventControls are filled. Example: with active
            // controls A, B and C and a change on B, only C is considered. C keeps its own value
            // if it already has a card number at that compPtr and cardPtr.
            bool modify = false;

            foreach (EntryEventControl entryEventControl in entryEventControls)
            {
                if (entryEventControl.Active)
                {
                    if (modify)
                    {
                        if (!entryEventControl.GetCardNumber(compPtr, cardPtr).HasValue)
                        {
                            entryEventControl.SetCardNumber(compPtr, cardPtr, cardNumber);
                        }
                    }
                    if (entryEventControl.EntryEventKey == entryEventKeyChangedOn)
                    {
                        modify = true;
                    }
                }
            }
        }

        // VALIDATE

        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();

            if (!entryMasterControl.Validate(null))
            {
                valid = false;
            }
            if (!EntryEventControl.Validate(this, null))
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
                questions.AddRange(entryMasterControl.SaveQuestions(null));
                foreach(EntryEventControl entryEventControl in entryEventControls)
                {
                    if (entryEventControl.Active)
                    {
                        questions.AddRange(entryEventControl.SaveQuestions(null));
                    }
                }
                return questions.ToArray();
            }
        }

        public void Save()
        {
            this.RunTransactionShowError(transaction =>
            {
                UpdateEntryMaster(transaction, new Entry(this.DataTableCacheGet.CombinedEvent));
            },
            () =>
            {
                base.ClearView();
                InitialiseControlsForAddNew();
            });
        }
    }
}
