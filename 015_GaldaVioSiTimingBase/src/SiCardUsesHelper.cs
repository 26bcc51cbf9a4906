using GaldaVio.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// A class which checks the other uses of an SI Card on an event and builds error messages from them
    /// </summary>
    public class SiCardUsesHelper
    {
        private int cardNumber;
        /// <summary>
        /// Whether to check if the card uses have data (as well as an entry)
        /// </summary>
        private bool checkForData;

        /// <summary>
        /// Make a new SI Card Uses Helper based an existing SI Card
        /// </summary>
        /// <param name="siCard">The SI Card</param>
        public SiCardUsesHelper(SiCard siCard)
            : this(siCard.EntryEvent.Event, siCard.CardNumber, siCard.EntryEvent.Entry, siCard.EntryEvent.EntryOrder, siCard, false, siCard.EntryEvent.Event.IsRelay ? siCard.EntryEvent.RelayTeam : null) { }

        /// <summary>
        /// Make a new SI Card Uses Helper where there isn't an SI Card yet
        /// </summary>
        /// <param name="entryMaster">the entry</param>
        /// <param name="eventObj">The event</param>
        /// <param name="entryOrder">The entry order being used</param>
        /// <param name="cardNumber">The card number</param>
        /// <remarks>Always checks for any entries even without downloaded data</remarks>
        public SiCardUsesHelper(Entry entryMaster, Event eventObj, int entryOrder, int cardNumber)
            : this(eventObj, cardNumber, entryMaster, entryOrder, null, false, null) { }

        /// <summary>
        /// Make a new SI Card Uses Helper for an entry on the event which hasn't got this SI Card yet
        /// </summary>
        /// <param name="entryEvent">The entry on the event</param>
        /// <param name="cardNumber">The card number</param>
        /// <param name="checkForData">Whether to check if the card uses have data (as well as an entry)</param>
        /// <param name="sameRelayTeamAllowed">Whether uses by the entry's own relay team are allowed</param>
        public SiCardUsesHelper(EntryEvent entryEvent, int cardNumber, bool checkForData = false, bool sameRelayTeamAllowed = false)
            : this(entryEvent.Event, cardNumber, entryEvent.Entry, entryEvent.EntryOrder, null, checkForData, sameRelayTeamAllowed ? entryEvent.RelayTeam : null) { }

        private List<SiCard> siCardsCouldBeReassigned = new List<SiCard>();
        /// <summary>
        /// Walks every use of the card on the event except the one being checked, collecting
        /// messages for Error and, when no SiCard exists yet, the uses that could be taken back.
        /// </summary>
        private SiCardUsesHelper(Event eventObj, int cardNumber, Entry entryMaster, int entryOrder, SiCard siCard, bool checkForData, RelayTeam relayTeam)
        {
            this.cardNumber = cardNumber;
            this.checkForData = checkForData;

            // Stays null when there is no existing SiCard, so the checks below treat the card
            // being checked as not returned.
            TimeSpan? siCardReturnTime = null;
            if (siCard != null)
            {
                siCardReturnTime = siCard.ReturnedTime;
            }

            List<string> problemList = new List<string>();
            SiCard findSiCard;
            foreach (SiCard siCardOnEvent in EntryEvent.GetCardUses(eventObj, cardNumber))
            {
                findSiCard = siCardOnEvent;
                // This is a reference comparison, so only the very same SiCard object is skipped.
                if (findSiCard != siCard)
                {
                    string entryName = " [" + findSiCard.EntryEvent.RecordRepresentationLong + "]";
                    // Lost or broken is only reported when no SiCard exists yet; an existing
                    // SiCard falls through to the other checks.
                    if (findSiCard.CardLostBroken && siCard == null)
                    {
                        problemList.Add("has been marked as lost or broken on" + entryName);
                    } else if (!eventObj.IsRelay || relayTeam != findSiCard.EntryEvent.RelayTeam)
                    {
                        // Reached only when the event is not a relay or the use belongs to a
                        // different relay team; uses on the same team raise nothing.
                        if (findSiCard.EntryEvent.Entry != entryMaster)
                        {
                            // A returned use on another entry only blocks when the event forbids
                            // reuse.
                            if (findSiCard.ReturnedTime.HasValue)
                            {
                                if (!eventObj.AllowCardReuse)
                                {
                                    problemList.Add("has already been used and can not be re-used" + entryName);
                                }
                            } else if (!siCardReturnTime.HasValue)
                            {
                                // Only unreturned uses on another entry count here, and only while
                                // the card being checked has not returned either.
                                if (checkForData && findSiCard.AnyData)
                                {
                                    problemList.Add("is active on another entry" + entryName);
                                } else if (siCard != null)
                                {
                                    problemList.Add("has an entry which has not yet returned" + entryName);
                                } else
                                {
                                    // This is reached only without an existing SiCard and when no
                                    // data check applies, so these uses can later be cleared by
                                    // ReassignSiCards.
                                    siCardsCouldBeReassigned.Add(findSiCard);
                                }
                            }
                        } else if (!eventObj.AllowCardReuse)
                        {
                            // The same entry at a different entry order counts as a reuse.
                            problemList.Add("has already been used and can not be re-used" + entryName);
                        } else if (!siCardReturnTime.HasValue)
                        {
                            // While this card is out, a later entry order that has already
                            // returned is a conflict. For example, checking order 1 against a
                            // returned order 2 is reported.
                            if (findSiCard.EntryEvent.EntryOrder > entryOrder)
                            {
                                if (findSiCard.ReturnedTime != null)
                                {
                                    problemList.Add("has a later entry on the event for the same entry which has returned" + entryName);
                                }
                            }
                        } else if (findSiCard.EntryEvent.EntryOrder < entryOrder)
                        {
                            // Once this card has returned, an earlier entry order that is still
                            // out is a conflict.
                            if (findSiCard.ReturnedTime == null)
                            {
                                problemList.Add("has an earlier entry on the event for the same entry which has not yet returned" + entryName);
                            }
                        }
                    }
                }
            }

            // Error stays null when nothing was found. Two problems give "SI-Card 1234 has already
            // been used and can not be re-used [A], is active on another entry [B]."
            if (problemList.Count > 0)
            {
                Error
                    = "SI-Card " + cardNumber.ToString()
                    + " " + string.Join(", ", problemList.ToArray()) + ".";
            }
        }

        /// <summary>
        /// The error message produced - or null if there isn't  one
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Whether it is possible to re-assign an SI Card to a new Entry
        /// </summary>
        public bool GotSiCardCouldBeReassigned
        {
            get
            {
                // Only uses collected by the constructor count, so this is never true when the
                // helper was built from an existing SiCard.
                return siCardsCouldBeReassigned.Count > 0;
            }
        }

        /// <summary>
        /// Gets a message telling the user that we can't reassign the SI Cards
        /// </summary>
        /// <remarks>Only works if GotSiCardCouldBeReassigned</remarks>
        public string DontReassignError
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("SI-Card ");
                sb.Append(cardNumber.ToString());

                sb.Append(" already had ");
                // The wording is singular for one use and plural otherwise; each entry then goes
                // on its own line.
                if (siCardsCouldBeReassigned.Count == 1)
                {
                    sb.Append("an entry: ");
                } else
                {
                    sb.Append("entries: ");
                }

                foreach (SiCard siCard in siCardsCouldBeReassigned)
                {
                    sb.AppendLine();
                    sb.Append(siCard.EntryEvent.RecordRepresentationLong);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets a message to show the change being made if reassigning the SI Cards
        /// </summary>
        /// <remarks>Only works if GotSiCardCouldBeReassigned</remarks>
        public string ReassignSiCardMessage
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("SI-Card ");
                sb.Append(cardNumber.ToString());

                sb.Append(" already had ");
                if (siCardsCouldBeReassigned.Count == 1)
                {
                    sb.Append("an entry which has");
                } else
                {
                    sb.Append("entries which have");
                }

                sb.Append(" been changed back to ");
                // "Hire" matches the wording in ReassignSiCardQuestion, so the question and the
                // confirmation describe the same change.
                sb.Append("Hire");
                sb.Append(".");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets a message to show the change being made if reassigning the SI Cards
        /// </summary>
        /// <remarks>Only works if GotSiCardCouldBeReassigned</remarks>
        public string ReassignSiCardQuestion
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("An entry already exists for SI-Card ");
                sb.AppendLine(cardNumber.ToString());
                // This describes what ReassignSiCards will do, so it must stay in step with that
                // method.
                sb.Append("Would you like to re-assign this SI-Card? This will remove the SI-Card in the following ");
                if (siCardsCouldBeReassigned.Count == 1)
                {
                    sb.Append("entry and change it");
                } else
                {
                    sb.Append("entries and change them");
                }

                sb.Append(" back to ");
                sb.Append("Hire");
                sb.AppendLine(":");
                foreach (SiCard siCard in siCardsCouldBeReassigned)
                {
                    sb.AppendLine();
                    sb.Append(siCard.EntryEvent.RecordRepresentationLong);
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// Re-assign the SI Cards
        /// </summary>
        /// <param name="transaction">The data transaction to use</param>
        /// <remarks>Only works if GotSiCardCouldBeReassigned</remarks>
        public void ReassignSiCards(DataTransaction transaction)
        {
            // Only the uses collected by the constructor are changed; an empty list makes this do
            // nothing.
            foreach (SiCard siCard in siCardsCouldBeReassigned)
            {
                if (checkForData) //If we know there is only an entry record and no Downloaded Data & Punches
                {
                    siCard.Delete(transaction, false);
                } else
                {
                    siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
                }
            }
        }
    }
}
