/*
 * Adds the current event to an entry that already exists in the combined event. The existing entry
 * is shown, validated and saved, and a new entry event for this event is created for it in one
 * transaction. The view is hidden for relays and for events that allow more than one course per
 * entry.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// View that allows you to create a new EntryEvent from a card number where the associated Entry already exists.
    /// </summary>
    public class AddEntryToCombinedEventEntryView : EntryViewBase<DataTableCacheGetEventAndEntry>, ISaveView
    {
        /// <summary>
        /// Initialises a new instance of the AddEntryToCombinedEventEntryView class.
        /// </summary>
        public AddEntryToCombinedEventEntryView(SiTiming application, View parentView)
            : base(application, parentView)
        {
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
            // Either condition below hides the view even when the base allows it; for example,
            // MaximumCoursesPerEntryToUse of 2 hides it and 1 keeps it.
            bool canShow = base.CanShowView();
            Event on = DataTableCacheGet.Event;
            if (on.IsRelay)
            {
                canShow = false;
            }
            if (on.MaximumCoursesPerEntryToUse > 1)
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
            // The existing entry is shown with a null entry event, since the entry event for this
            // event is only created in Save.
            ShowData(DataTableCacheGet.Entry, null);
        }

        /// <summary>
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            // Validation runs against the existing entry with no entry event; both checks always
            // run.
            if (!ExtraValidation(DataTableCacheGet.Entry, null))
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
                List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>(base.SaveQuestions);
                multipleQuestions.AddRange(GetSaveQuestions(DataTableCacheGet.Entry, null));
                return multipleQuestions.ToArray();
            }
        }

        /// <summary>
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                // The existing entry is updated in place rather than a new one being created; its
                // cards are then reassigned and a new entry event is built for the current event.
                entryMasterControl.Save(transaction, DataTableCacheGet.Entry);
                ReassignSiCards(transaction, DataTableCacheGet.Entry, null);

                EntryEvent newEntryEvent = new EntryEvent(DataTableCacheGet.Entry, new EntryEventKey(DataTableCacheGet.Event, 1));
                UpdateEntryEvent(transaction, newEntryEvent, null);
            });
        }
    }
}
