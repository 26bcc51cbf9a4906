/*
 * Builds a new entry from a card download that has no matching entry yet. The form opens blank
 * with the download's card number filled in, and the result preview is worked out from the
 * download alone. Saving creates the entry and its entry event in one transaction and links the
 * download to them. A card archive given through CardArchive before the view opens is handed to
 * the entry details control on open.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using System.Drawing;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// View that allows you to create a new Entry from download.
    /// </summary>
    public class AddEntryDownloadView : EntryViewDownloadBase<DataTableCacheGetDownload>, ISaveView
    {
        /// <summary>
        /// Set only through CardArchive and read in OpenViewShowData; null means no archive data is
        /// applied.
        /// </summary>
        private ICardArchive cardArchive;

        /// <summary>
        /// Initialises a new instance of the AddEntryDownloadView class.
        /// </summary>
        public AddEntryDownloadView(SiTiming application, View parentView, DownloadControl.GetInterimResultSettingsDelegate getInterimResultSettingsDelegate = null, IAborter aborter = null)
            : base(application, parentView, getInterimResultSettingsDelegate, aborter)
        {
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            ShowData(null, null);
            downloadStatus.SetText("Download saved to unidentified pool. Complete the entry details on screen to create a new entry.", Color.Red);

            // Only one of the two card controls is shown, so the download's card number goes into
            // whichever is visible, at slot 0, 0 for the multiple-card control.
            if (!cardSingle.Visible)
            {
                cardsMultiple.SetCardNumber(0, 0, DataTableCacheGet.Download.CardNumber);
            }
            else
            {
                cardSingle.Value = DataTableCacheGet.Download.CardNumber;
            }
            DisplayCardStatus();

            if (cardArchive != null)
            {
                entryMasterControl.SetArchiveData(cardArchive);
            }
        }

        /// <summary>
        /// </summary>
        protected override IEntryEventForCalculatedResult EntryEventForCalculatedResult
        {
            get
            {
                // A new wrapper around the download is built on each read, so this never returns
                // null and a preview can be shown as soon as a course is found.
                return new PendingEntryEvent(DataTableCacheGet.Download);
            }
        }

        /// <summary>
        /// </summary>
        protected override bool ExtraValidation()
        {
            // Both checks always run, with no short-circuit; the view is valid only if neither
            // fails.
            bool valid = base.ExtraValidation();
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
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                // The new entry belongs to the download event's combined event; it is filled and
                // saved first, and the same object is then passed to ReassignSiCards and to the
                // new entry event.
                Entry newEntry = new Entry(DataTableCacheGet.Download.Event.CombinedEvent);
                entryMasterControl.Save(transaction, newEntry);
                ReassignSiCards(transaction, newEntry, null);

                EntryEvent newEntryEvent = new EntryEvent(newEntry, new EntryEventKey(DataTableCacheGet.Download.Event, 1));
                // Passing the download links it to the new entry event, whereas the other add
                // views pass null here.
                UpdateEntryEvent(transaction, newEntryEvent, DataTableCacheGet.Download);
            });
        }

        /// <summary>
        /// Card archive to get name/nsp from.
        /// </summary>
        public ICardArchive CardArchive
        {
            set
            {
                cardArchive = value;
            }
        }


    }
}
