/*
 * Compares the card numbers proposed for an entry event with the cards it already has and collects
 * the confirmation questions a save needs. The questions are added in order: first for removed
 * cards that carry punch data, then for new numbers already held by another entry. Each question
 * of the second kind also records that entry's card in duplicateSiCardsToRemove. Everything is
 * worked out in the constructor and read through the two properties.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyEntryEventSiCardCheckResult
    {
        private List<MultipleQuestion> questions = new List<MultipleQuestion>();
        private List<SiCard> duplicateSiCardsToRemove = new List<SiCard>();

        /// <summary>
        /// The entry already holding the card, when the event does not allow a card to be used by
        /// more than one entry; null when the card is free or reuse is allowed.
        /// </summary>
        private static SiCard FindDuplicateCardNumber(Event eventObj, int cardNumber)
        {
            SiCard[] uses = EntryEvent.GetByCardNumber(eventObj, cardNumber);
            // When several uses exist, only the first one returned by GetByCardNumber is reported.
            return (eventObj.AllowCardReuse || uses.Length == 0) ? null : uses[0];
        }

        public ModifyEntryEventSiCardCheckResult(Event eventObj, EntryEvent entryEvent, int[] cardNumbersProposed)
        {
            List<SiCard> siCardsRemoved = new List<SiCard>();
            List<int> cardNumbersInsert = new List<int>(cardNumbersProposed);

            // For a missing or new entry event nothing counts as removed, and every proposed
            // number is checked for duplicates. E.g. existing cards 5 and 6 with proposed 6 and 7
            // leave 5 removed and 7 to check.
            if (entryEvent != null && !entryEvent.IsNewRecord)
            {
                foreach (SiCard siCard in entryEvent.SiCards)
                {
                    if (cardNumbersInsert.Contains(siCard.CardNumber))
                    {
                        cardNumbersInsert.Remove(siCard.CardNumber);
                    }
                    else
                    {
                        siCardsRemoved.Add(siCard);
                    }
                }
            }

            foreach (SiCard siCard in siCardsRemoved)
            {
                // Removing a card whose combined punches are empty needs no confirmation.
                if (siCard.PunchesCombined(true).Length > 0)
                {
                    questions.Add(new MultipleQuestion("SI-Card " + siCard.CardNumber.ToString() + " has been removed from this entry but has data attached. Continue?", true));
                }
            }

            foreach (int cardNumber in cardNumbersInsert)
            {
                SiCard siCardDuplicate = FindDuplicateCardNumber(eventObj, cardNumber);
                if (siCardDuplicate != null)
                {
                    string sMessage = "An entry already exists for SI-Card " + cardNumber.ToString();
                    sMessage += "\r\nWould you like to re-assign this SI-Card? This will remove the SI-Card in the entry:\r\n\r\n";
                    sMessage += siCardDuplicate.EntryEvent.RecordRepresentationLong;
                    questions.Add(new MultipleQuestion(sMessage, true));
                    duplicateSiCardsToRemove.Add(siCardDuplicate);
                }
            }
        }

        public MultipleQuestion[] SaveQuestions
        {
            get
            {
                return questions.ToArray();
            }
        }

        public SiCard[] DuplicateSiCardsToRemove
        {
            get
            {
                return duplicateSiCardsToRemove.ToArray();
            }
        }
    }
}
