/*
 * Manual form for creating a new entry in a non-relay event with a single event and one course per
 * entry. Saving hands the transaction runner a second delegate that clears the form and shows it
 * blank again. A Clear button and ClearCriteria perform the same reset on demand.
 */
using GaldaVio.Constants;
using GaldaVio.Base;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// View that allows you to create a new Entry.
    /// </summary>
    public class AddEntryView : EntryViewBase<DataTableCacheGetEvent>, ISaveView, IClearView
    {
        /// <summary>
        /// Initialises a new instance of the AddEntryView class.
        /// </summary>
        public AddEntryView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// </summary>
        protected override void BuildExtraControls(LayoutPanel buttonsRow)
        {
            base.BuildExtraControls(buttonsRow);
            Button clear = new Button(buttonsRow);
            clear.SetAction(WinAction.Clear);
        }

        /// <summary>
        /// </summary>
        public override string GetName()
        {
            return "Add Entry";
        }

        /// <summary>
        /// </summary>
        protected override bool CanShowView()
        {
            // A relay, or an event that is not single-event with one course per entry, hides the
            // view whatever the base returns.
            bool canShow = base.CanShowView();
            Event on = DataTableCacheGet.Event;
            if (on.IsRelay)
            {
                canShow = false;
            }
            if (!on.IsSingleEventAndSingleCoursePerEntry)
            {
                canShow = false;
            }
            return canShow;
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Initialise();
        }

        /// <summary>
        /// Shared by opening and resetting, so both show the same blank form with no entry or entry
        /// event.
        /// </summary>
        private void Initialise()
        {
            ShowData(null, null);
        }

        /// <summary>
        /// </summary>
        public void ClearCriteria()
        {
            ClearAndInitialise();
        }

        /// <summary>
        /// Clears the controls first so that Initialise starts from an empty view.
        /// </summary>
        private void ClearAndInitialise()
        {
            ClearView();
            Initialise();
        }

        /// <summary>
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            // Both checks always run; the view is valid only if neither fails.
            if (!ExtraValidation(null, null))
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// </summary>
        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                // Base questions come first, followed by those for a new entry.
                List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>(base.SaveQuestions);
                multipleQuestions.AddRange(GetSaveQuestions(null, null));
                return multipleQuestions.ToArray();
            }
        }

        /// <summary>
        /// </summary>
        public void Save()
        {
            // Unlike the other entry views, this uses RunTransactionShowError with a second
            // delegate that clears and re-initialises the form, ready for the next entry.
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                // The new entry is saved before ReassignSiCards and before the entry event is
                // built from it; no download is involved, so null is passed.
                Entry newEntry = new Entry(DataTableCacheGet.Event.CombinedEvent);
                entryMasterControl.Save(transaction, newEntry);
                ReassignSiCards(transaction, newEntry, null);

                EntryEvent newEntryEvent = new EntryEvent(newEntry, new EntryEventKey(DataTableCacheGet.Event, 1));
                UpdateEntryEvent(transaction, newEntryEvent, null);
            },
            delegate()
            {
                ClearAndInitialise();
            });
        }
   
    }
}
