/*
 * Creates a new entry for a card number taken from a punch. AddEntryByPunch stores the punch, and
 * opening the view shows a blank form with that card number locked in, a battery message when a
 * status is found, and an archive search. Saving creates the entry and an entry event for the
 * current event in one transaction.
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
    /// View that allows you to create a new Entry from a card number.
    /// </summary>
    public class AddEntryFromCardNumberView : EntryViewBase<DataTableCacheGetEvent>, ISaveView
    {
        /// <summary>
        /// Set by AddEntryByPunch and read in OpenViewShowData; it has to be set before the view
        /// opens, because its card number is read there with no null check.
        /// </summary>
        private IPunchData addEntryByPunch;
        /// <summary>
        /// Battery label placed in the card row; it is shown only when a status is found in the
        /// single-card layout.
        /// </summary>
        private DataLabel batteryStatusAddEntryByPunch;

        /// <summary>
        /// Initialises a new instance of the AddEntryFromCardNumberView class.
        /// </summary>
        public AddEntryFromCardNumberView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            // Both card controls are disabled, so the card number stays the one taken from the
            // punch.
            cardSingle.Enabled = false;
            cardsMultiple.Enabled = false;

        }

        /// <summary>
        /// </summary>
        protected override void BuildCardRowControls(LayoutPanel cardRow)
        {
            base.BuildCardRowControls(cardRow);
            batteryStatusAddEntryByPunch = new DataLabel(cardRow);
            batteryStatusAddEntryByPunch.Visible = false;
            batteryStatusAddEntryByPunch.SetFont(Label.FontType.Title);
        }

        /// <summary>
        /// </summary>
        public override string GetName()
        {
            return "Add Entry";
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            ShowData(null, null);
            // Hidden again on each open, so a status from an earlier punch does not stay on screen
            // when the new one has none or the multiple-card control is in use.
            batteryStatusAddEntryByPunch.Visible = false;

            if (!cardSingle.Visible)
            {
                cardsMultiple.SetCardNumber(0, 0, addEntryByPunch.CardNumber);
            }
            else
            {
                cardSingle.Value = addEntryByPunch.CardNumber;
                // The battery status is judged against the event date, and only in the single-card
                // layout; a null status leaves the label hidden.
                CardBatteryLevel.BatteryStatus? status = CardBatteryLevel.GetBatteryStatus(addEntryByPunch, DataTableCacheGet.Event.Date);
                if (status != null)
                {
                    batteryStatusAddEntryByPunch.SetText(CardBatteryLevel.BatteryMessage(string.Empty,
                                    status, false), CardBatteryLevel.BatteryStatusColour(status));
                    batteryStatusAddEntryByPunch.Visible = true;
                }
            }
            DisplayCardStatus();
            SearchArchive();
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
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                // The new entry belongs to the event's combined event and is saved before card
                // reassignment and entry event creation, which both take it; null is passed for
                // the download since none exists here.
                Entry newEntry = new Entry(DataTableCacheGet.Event.CombinedEvent);
                entryMasterControl.Save(transaction, newEntry);
                ReassignSiCards(transaction, newEntry, null);

                EntryEvent newEntryEvent = new EntryEvent(newEntry, new EntryEventKey(DataTableCacheGet.Event, 1));
                UpdateEntryEvent(transaction, newEntryEvent, null);
            });
        }

        /// <summary>
        /// </summary>
        public void AddEntryByPunch(IPunchData punch)
        {
            // Only stores the punch; it takes effect the next time the view opens.
            addEntryByPunch = punch;
        }


        
    }
}
