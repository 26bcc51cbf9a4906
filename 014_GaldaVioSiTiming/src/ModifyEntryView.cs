/*
 * Edits an existing entry and its entry event for the current event. Both are shown on open and
 * checked by the base validation and the entry-specific validation. They are then saved together
 * in one transaction, with the entry's cards reassigned.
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
    /// View that allows you to modify an Entry.
    /// </summary>
    public class ModifyEntryView : EntryViewBase<DataTableCacheGetEntryEvent>, ISaveView
    {
        /// <summary>
        /// Initialises a new instance of the ModifyEntryView class.
        /// </summary>
        public ModifyEntryView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// </summary>
        public override string GetName()
        {
            return "Modify Entry";
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Both the entry and its entry event are passed, so the form shows their current
            // values rather than a blank form.
            ShowData(DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent);
        }

        /// <summary>
        /// </summary>
        protected override bool ExtraValidation()
        {
            // Both checks always run; the view is valid only if neither fails.
            bool valid = base.ExtraValidation();
            if (!ExtraValidation(DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent))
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
                // Base questions come first, followed by those for this entry and entry event.
                List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>(base.SaveQuestions);
                multipleQuestions.AddRange(GetSaveQuestions(DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent));
                return multipleQuestions.ToArray();
            }
        }

        /// <summary>
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                // The entry is saved before its cards are reassigned and the entry event is
                // updated; null is passed for the download because none is involved.
                entryMasterControl.Save(transaction, DataTableCacheGet.EntryEvent.Entry);
                ReassignSiCards(transaction, DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent);
                UpdateEntryEvent(transaction, DataTableCacheGet.EntryEvent, null);
            });
        }

    }
}
