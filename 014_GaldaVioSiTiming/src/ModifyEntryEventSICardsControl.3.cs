/*
 * Builds and manages the SI-card number inputs for one entry in one event. There is one column per
 * competitor, or per card slot when cards belong to the entry, and each column holds a row of card
 * boxes and an add button. Five lists indexed by the same compPtr grow together in
 * CreateCardNumberTextBoxAsNeeded and never shrink; surplus boxes are hidden and reused instead.
 * SetEvent sets the event and clears the boxes, and SetEntry then calls SetCompetitors to lay out
 * the columns before it fills in the entry's cards. Validate, Save and the card lists read back
 * only the visible boxes, and the event's card allocation settings decide which positions apply
 * and how each is labelled.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyEntryEventSICardsControl
    {
        private View<SiTiming> view;
        private LayoutPanel layoutColumnForCards;
        private Button addCardPerEntry;
        /// <summary>
        /// Per compPtr: the panel holding that column's add button and row of boxes. This list and
        /// the four after it always have the same length.
        /// </summary>
        private List<LayoutPanel> layoutPanelsForCards = new List<LayoutPanel>();
        private List<Button> addCardCompetitors = new List<Button>();
        private List<LayoutPanel> layoutRowsForCards = new List<LayoutPanel>();
        /// <summary>
        /// cardNumberRows[compPtr][cardPtr] is the box for one card. When allocation is per entry,
        /// only index 0 of each column is used and compPtr counts cards rather than competitors.
        /// </summary>
        private List<List<TextBoxCardNumber>> cardNumberRows = new List<List<TextBoxCardNumber>>();
        private List<Label> blankLines = new List<Label>();
        /// <summary>
        /// Shows the allocation legend; SetEvent fills it but leaves it hidden, and SetEntry shows
        /// it.
        /// </summary>
        private DataLabel cardAllocation;

        private CardNumberExitDelegate cardNumberExitDelegate;
        private Event eventObj;
        /// <summary>
        /// Competitor labels from the last SetCompetitors, or null after SetEvent; they feed the
        /// labels and bound which competitor columns apply.
        /// </summary>
        private string[] compRepresentations;

        /// <summary>
        /// Gives the box's value as a one-item array, or an empty array when the box is blank, in
        /// the int[] form of the cardNumbersProposed argument of ModifyEntryEventSiCardCheckResult.
        /// </summary>
        public static int[] CardNumbersProposedFromSingle(TextBoxCardNumber textBox)
        {
            if (textBox.Value.HasValue)
            {
                return new int[] { textBox.Value.Value };
            }
            return new int[0];
        }

        public ModifyEntryEventSICardsControl(View<SiTiming> view, LayoutBase layoutBase, CardNumberExitDelegate cardNumberExitDelegate = null)
        {
            this.view = view;
            this.cardNumberExitDelegate = cardNumberExitDelegate;

            cardAllocation = new DataLabel(layoutBase);
            cardAllocation.SetFont(Label.FontType.Title);

            layoutColumnForCards = new LayoutPanel(layoutBase, false);
            addCardPerEntry = new Button(layoutBase);
            addCardPerEntry.SetImage("Plus.gif");
            addCardPerEntry.Text = "Add SI-Card";
            addCardPerEntry.ClickDelegate = AddCardPerEntry;
        }

        /// <summary>
        /// Creates only the next missing column and the next missing box, so compPtr may be at most
        /// cardNumberRows.Count and cardPtr at most that column's box count; a larger index fails
        /// on the list lookup. To reach box 2 of a column, boxes 0 and 1 must already exist, as
        /// SetEntry's walk from 0 ensures.
        /// </summary>
        private void CreateCardNumberTextBoxAsNeeded(int compPtr, int cardPtr)
        {
            // Need to create a new column
            if (cardNumberRows.Count == compPtr)
            {
                layoutPanelsForCards.Add(new LayoutPanel(layoutColumnForCards, false));

                Button addCardCompetitor = new Button(layoutPanelsForCards[compPtr]);
                addCardCompetitor.SetImage("Plus.gif");
                addCardCompetitor.Text = "Add SI-Card";
                // Hidden until SetCompetitors shows it for per-competitor allocation that allows
                // several cards.
                addCardCompetitor.Visible = false;
                // The delegate captures this call's compPtr parameter, so each button adds a box
                // to its own column.
                addCardCompetitor.ClickDelegate = (Button.ButtonClickDelegate)delegate()
                {
                    AddCardCompetitor(compPtr);
                };
                addCardCompetitors.Add(addCardCompetitor);

                layoutRowsForCards.Add(new LayoutPanel(layoutPanelsForCards[compPtr], true));

                cardNumberRows.Add(new List<TextBoxCardNumber>());

                // Spacer after the column, shown only for per-competitor columns that allow
                // several cards.
                Label blankLine = new Label(layoutColumnForCards);
                blankLine.Visible = false;
                blankLines.Add(blankLine);
            }
            // need a new textbox
            if (cardNumberRows[compPtr].Count == cardPtr)
            {
                TextBoxCardNumber textboxCardNumber = new TextBoxCardNumber(layoutRowsForCards[compPtr]);
                textboxCardNumber.Required = false;
                textboxCardNumber.ExitDelegate = ExitCardNumber;

                cardNumberRows[compPtr].Add(textboxCardNumber);

                // Only the first box of a column carries a label, so the label is set once, when
                // that box appears.
                if (cardPtr == 0)
                {
                    SetCardNumberTextBoxLabel(compPtr);
                }
            }
        }

        /// <summary>
        /// When each column has a single box (per entry or one card only), the label goes on box 0;
        /// otherwise it goes on the column's add button. Examples: per entry with several cards,
        /// compPtr 1 gives "SI-Card2"; per competitor with several cards and not
        /// competitor-specific, compPtr 0 gives "SI-Cards 1"; competitor-specific gives "SI-Cards "
        /// plus that competitor's representation. Nothing changes while no event is set, and box 0
        /// of the column must already exist.
        /// </summary>
        private void SetCardNumberTextBoxLabel(int compPtr)
        {
            if (eventObj != null)
            {
                string label = "SI-Card";

                if (eventObj.CombinedEvent.CardAllocation.PerEntry)
                {
                    if (!eventObj.CombinedEvent.CardAllocation.OneOnly)
                    {
                        label += (compPtr + 1).ToString();
                    }
                }
                else
                {
                    if (!eventObj.CombinedEvent.CardAllocation.OneOnly)
                    {
                        label += "s";
                    }
                    if (compRepresentations != null && compRepresentations.Length > compPtr)
                    {
                        if (!eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
                        {
                            label += " " + (compPtr + 1).ToString();
                        }
                        else if (!String.IsNullOrEmpty(compRepresentations[compPtr]))
                        {
                            label += " " + compRepresentations[compPtr];
                        }
                    }
                }

                if (eventObj.CombinedEvent.CardAllocation.PerEntry || eventObj.CombinedEvent.CardAllocation.OneOnly)
                {
                    this.cardNumberRows[compPtr][0].Label = label;
                    this.addCardCompetitors[compPtr].Label = String.Empty;
                }
                else
                {
                    this.addCardCompetitors[compPtr].Label = label;
                    this.cardNumberRows[compPtr][0].Label = String.Empty;
                }
            }
        }

        /// <summary>
        /// Finds the position of the box that lost focus by reference and passes the position and
        /// value (null when blank) to the constructor's delegate; without a delegate nothing
        /// happens.
        /// </summary>
        private void ExitCardNumber(TextBox tb)
        {
            if (cardNumberExitDelegate != null)
            {
                for (int compPtr = 0; compPtr < cardNumberRows.Count; compPtr++)
                {
                    for (int cardPtr = 0; cardPtr < cardNumberRows[compPtr].Count; cardPtr++)
                    {
                        if (cardNumberRows[compPtr][cardPtr] == tb)
                        {
                            cardNumberExitDelegate(compPtr, cardPtr, cardNumberRows[compPtr][cardPtr].Value);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the first hidden slot before creating a new one, so slots hidden by SetEvent come
        /// back empty.
        /// </summary>
        private void AddCardPerEntry()
        {
            view.RedrawSmoothly(delegate()
            {
                bool isFound = false;
                foreach (List<TextBoxCardNumber> textboxCards in cardNumberRows)
                {
                    // Per-entry columns use only box 0, so a hidden box 0 marks a free slot.
                    if (!textboxCards[0].Visible)
                    {
                        textboxCards[0].Visible = true;
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    // With no free slot, cardNumberRows.Count is always a valid next index, so
                    // this adds a column with its first box.
                    CreateCardNumberTextBoxAsNeeded(cardNumberRows.Count, 0);
                }
            });
        }

        private void AddCardCompetitor(int compPtr)
        {
            view.RedrawSmoothly(delegate()
            {
                bool isFound = false;
                // Looks only at this competitor's boxes: it reveals the first hidden box, or adds
                // a new box at the end of the row.
                foreach (TextBoxCardNumber textboxCardNumber in cardNumberRows[compPtr])
                {
                    if (!textboxCardNumber.Visible)
                    {
                        textboxCardNumber.Visible = true;
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    CreateCardNumberTextBoxAsNeeded(compPtr, cardNumberRows[compPtr].Count);
                }
            });
        }

        /// <summary>
        /// Hides every box and clears its value but keeps its control; values are filled again
        /// when SetEntry or SetCardNumber fill a slot.
        /// </summary>
        public void SetEvent(Event eventObj)
        {
            this.eventObj = eventObj;
            // Cleared so that labels set below leave out competitor numbers and names until
            // SetCompetitors supplies them.
            this.compRepresentations = null;
            if (eventObj != null)
            {
                this.cardAllocation.Text = "SI-Card Allocation " + eventObj.CombinedEvent.CardAllocation.Legend();
            }
            this.cardAllocation.Visible = false;
            for (int compPtr = 0; compPtr < cardNumberRows.Count; compPtr++)
            {
                // Labels are refreshed for the new event's allocation settings even though the
                // boxes are then hidden.
                SetCardNumberTextBoxLabel(compPtr);
                foreach (TextBoxCardNumber textboxCardNumber in cardNumberRows[compPtr])
                {
                    textboxCardNumber.Value = null;
                    textboxCardNumber.Visible = false;
                }
                this.addCardCompetitors[compPtr].Visible = false;
                this.blankLines[compPtr].Visible = false;
            }
            // The per-entry add button is offered only when an entry may hold more than one card.
            this.addCardPerEntry.Visible = this.eventObj != null && this.eventObj.CombinedEvent.CardAllocation.PerEntry && !this.eventObj.CombinedEvent.CardAllocation.OneOnly;
        }

        /// <summary>
        /// Expects SetEvent to have set the event and cleared the boxes first. The event's
        /// allocation settings are read throughout, and the competitor-specific placement below
        /// looks for empty boxes.
        /// </summary>
        public void SetEntry(Entry entryMaster, EntryEvent entryEvent)
        {
            cardAllocation.Visible = true;

            List<string> compRepresentations = new List<string>();

            if (entryMaster != null)
            {
                foreach (Competitor competitor in entryMaster.Competitors)
                {
                    compRepresentations.Add(competitor.RecordRepresentation);
                }
            }
            else
            {
                // Without an entry, placeholders are made for the event's minimum number of
                // competitors; e.g. a minimum of 2 gives competitor numbers 1 and 2.
                for (int competitorNo = 1; competitorNo <= eventObj.CombinedEvent.MinNumberCompetitors; competitorNo++)
                {
                    compRepresentations.Add(Competitor.CompetitorRepresentation(eventObj.CombinedEvent, null, null, competitorNo));
                }
            }

            // Draw competitors - BEFORE entry event cards so if competitor specific its all alright!
            SetCompetitors(compRepresentations.ToArray(), null);

            if (entryEvent != null)
            {
                if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
                {
                    foreach (SiCard siCard in entryEvent.SiCards)
                    {
                        // The card's competitor is matched by reference against the entry's
                        // competitors, and the matching index picks the column, so entryMaster is
                        // needed whenever entryEvent is given here.
                        for (int competitorPtr = 0; competitorPtr < entryMaster.Competitors.Length; competitorPtr++)
                        {
                            // SiCard must be attached to competitor
                            if (siCard.Competitor == entryMaster.Competitors[competitorPtr])
                            {
                                int cardPtr = 0;
                                bool cardAssigned = false;

                                // Walks the competitor's boxes from 0, creating each as needed,
                                // until it finds an empty one; e.g. a competitor with two cards
                                // gets them in boxes 0 and 1. Boxes still holding values are
                                // skipped.
                                do
                                {
                                    CreateCardNumberTextBoxAsNeeded(competitorPtr, cardPtr);
                                    int? cnValue = (cardNumberRows[competitorPtr][cardPtr].Value);

                                    if (!cnValue.HasValue)
                                    {
                                        cardNumberRows[competitorPtr][cardPtr].Value = siCard.CardNumber;
                                        cardNumberRows[competitorPtr][cardPtr].Visible = true;
                                        cardAssigned = true;
                                    }

                                    cardPtr++;

                                } while (!cardAssigned);
                            }
                        }
                    }
                }
                else
                {
                    // Card i goes into box 0 of column i. In per-entry mode that column is a card
                    // slot and is shown; otherwise visibility stays as SetCompetitors left it.
                    for (int siCardPtr = 0; siCardPtr < entryEvent.SiCards.Length; siCardPtr++)
                    {
                        CreateCardNumberTextBoxAsNeeded(siCardPtr, 0);
                        cardNumberRows[siCardPtr][0].Value = entryEvent.SiCards[siCardPtr].CardNumber;

                        if (eventObj.CombinedEvent.CardAllocation.PerEntry)
                        {
                            cardNumberRows[siCardPtr][0].Visible = true;
                        }
                    }
                }
            }

            // A per-entry event always shows at least the first slot; when there is no entry
            // event, any slots beyond it are hidden.
            if (eventObj.CombinedEvent.CardAllocation.PerEntry)
            {
                CreateCardNumberTextBoxAsNeeded(0, 0);
                cardNumberRows[0][0].Visible = true;
                if (entryEvent == null)
                {
                    for (int compPtr = 1; compPtr < cardNumberRows.Count; compPtr++)
                    {
                        cardNumberRows[compPtr][0].Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only per-competitor allocation with an event set is laid out here; otherwise the
        /// representations are just stored. Each competitor gets a column with box 0 shown, and the
        /// add button, border and spacer appear only when several cards are allowed.
        /// </summary>
        public void SetCompetitors(string[] compRepresentations, int? previousCompetitorNoRemoved)
        {
            this.compRepresentations = compRepresentations;

            // If per entry we don't touch the values
            if (eventObj != null && !eventObj.CombinedEvent.CardAllocation.PerEntry)
            {
                for (int compPtr = 0; compPtr < compRepresentations.Length; compPtr++)
                {
                    CreateCardNumberTextBoxAsNeeded(compPtr, 0);
                    SetCardNumberTextBoxLabel(compPtr);

                    cardNumberRows[compPtr][0].Visible = true;
                    addCardCompetitors[compPtr].Visible = !eventObj.CombinedEvent.CardAllocation.OneOnly;

                    layoutPanelsForCards[compPtr].Border = !eventObj.CombinedEvent.CardAllocation.OneOnly;
                    blankLines[compPtr].Visible = !eventObj.CombinedEvent.CardAllocation.OneOnly;

                    // We need to shift any competitor specific card numbers up
                    if (previousCompetitorNoRemoved.HasValue && compPtr >= previousCompetitorNoRemoved.Value - 1 && cardNumberRows.Count > compPtr + 1)
                    {
                        for (int cardPtr = 0; cardPtr < cardNumberRows[compPtr + 1].Count; cardPtr++)
                        {
                            if (cardNumberRows[compPtr + 1][cardPtr].Visible)
                            {
                                // A target box is created only when there is a value to move, but
                                // an existing target box is overwritten even with a blank, so its
                                // old value does not linger.
                                if (cardNumberRows[compPtr + 1][cardPtr].Value.HasValue || cardPtr < cardNumberRows[compPtr].Count)
                                {
                                    CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
                                    cardNumberRows[compPtr][cardPtr].Visible = true;
                                    cardNumberRows[compPtr][cardPtr].Value = cardNumberRows[compPtr + 1][cardPtr].Value;
                                }
                            }
                        }

                        // Hide any surplus card numbers this competitor has beyond those of the next one
                        for (int cardPtr = cardNumberRows[compPtr + 1].Count; cardPtr < cardNumberRows[compPtr].Count; cardPtr++)
                        {
                            cardNumberRows[compPtr][cardPtr].Visible = false;
                        }
                    }
                }

                // We need to hide any holders for blank entries in compRepresentations
                for (int compPtr = compRepresentations.Length; compPtr < cardNumberRows.Count; compPtr++)
                {
                    // Columns beyond the competitor count keep their controls and values but are
                    // hidden, so Validate, Save and the card lists ignore them.
                    foreach (TextBoxCardNumber textboxCardNumber in cardNumberRows[compPtr])
                    {
                        textboxCardNumber.Visible = false;
                    }
                    addCardCompetitors[compPtr].Visible = false;
                }
            }
        }

        /// <summary>
        /// Visible boxes in column order, then box order, whether or not they hold a value.
        /// </summary>
        public TextBoxCardNumber[] CardNumberControlsInUse
        {
            get
            {
                List<TextBoxCardNumber> cardNumbersActive = new List<TextBoxCardNumber>(0);
                foreach (List<TextBoxCardNumber> cardNumbers in cardNumberRows)
                {
                    foreach (TextBoxCardNumber cardNumber in cardNumbers)
                    {
                        if (cardNumber.Visible)
                        {
                            cardNumbersActive.Add(cardNumber);
                        }
                    }
                }
                return cardNumbersActive.ToArray();
            }
        }

        /// <summary>
        /// Values of the visible boxes with repeats dropped, in the order first met; e.g. 5, 7, 5
        /// gives 5 and 7.
        /// </summary>
        public int[] AllVisibleNonNullCards
        {
            get
            {
                List<int> cardNumbers = new List<int>();
                foreach (List<TextBoxCardNumber> textboxCardsRow in cardNumberRows)
                {
                    foreach (TextBoxCardNumber textboxCard in textboxCardsRow)
                    {
                        if (textboxCard.Visible)
                        {
                            if (textboxCard.Value.HasValue)
                            {
                                if (!cardNumbers.Contains(textboxCard.Value.Value))
                                {
                                    cardNumbers.Add(textboxCard.Value.Value);
                                }
                            }
                        }
                    }
                }
                return cardNumbers.ToArray();
            }
        }

        /// <summary>
        /// Flags each visible box whose value already appeared in an earlier visible box; e.g. 1234
        /// in column 0 and again in column 1 marks only the second. Hidden and blank boxes are
        /// ignored.
        /// </summary>
        public bool Validate()
        {
            bool isValid = true;
            List<int> cardNumbersUsed = new List<int>();

            foreach (List<TextBoxCardNumber> cardRows in cardNumberRows)
            {
                foreach (TextBoxCardNumber cardNumber in cardRows)
                {
                    if (cardNumber.Visible)
                    {
                        if (cardNumber.Value.HasValue)
                        {
                            if (cardNumbersUsed.Contains(cardNumber.Value.Value))
                            {
                                cardNumber.ValidationError = "This is a duplicate SI-Card within this entry.";
                                isValid = false;
                            }
                            else
                            {
                                cardNumbersUsed.Add(cardNumber.Value.Value);
                            }
                        }
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Each visible, non-blank box is matched to the entry event's card with the same number,
        /// or to a newly constructed SiCard. Then each existing card that no box matched is deleted
        /// through the transaction. For competitor-specific allocation the box's column index picks
        /// the competitor, so the columns must line up with the entry's competitor list.
        /// </summary>
        public void Save(DataTransaction transaction, EntryEvent entryEvent)
        {
            List<SiCard> siCardsToSave = new List<SiCard>();

            // Write new cards
            for (int compPtr = 0; compPtr < cardNumberRows.Count; compPtr++)
            {
                foreach (TextBoxCardNumber cardNumber in cardNumberRows[compPtr])
                {
                    if (cardNumber.Visible)
                    {
                        if (cardNumber.Value.HasValue)
                        {
                            SiCard siCard = null;
                            foreach (SiCard checkCard in entryEvent.SiCards)
                            {
                                if (checkCard.CardNumber == cardNumber.Value)
                                {
                                    siCard = checkCard;
                                    break;
                                }
                            }
                            if (siCard == null)
                            {
                                siCard = new SiCard(entryEvent, cardNumber.Value.Value);
                            }

                            if (entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                            {
                                siCard.Competitor = entryEvent.Entry.Competitors[compPtr];
                            }
                            siCardsToSave.Add(siCard);
                        }
                    }
                }
            }

            // Remove old cards
            foreach (SiCard siCard in entryEvent.SiCards)
            {
                // Kept cards are compared by reference with those matched above, so a card whose
                // number is still in a visible box is not deleted.
                if (!siCardsToSave.Contains(siCard))
                {
                    siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
                }
            }
        }

        /// <summary>
        /// Per competitor, any box of an existing competitor column applies, or only box 0 when
        /// there is one card only; e.g. with 2 competitors, (2,0) is rejected. Per entry, only box
        /// 0 of a slot applies, and only slot 0 when there is one card only. Not-per-entry checks
        /// need compRepresentations to be set.
        /// </summary>
        private bool CardNumberPointersApply(int compPtr, int cardPtr)
        {
            if (!eventObj.CombinedEvent.CardAllocation.PerEntry)
            {
                if (compPtr >= compRepresentations.Length)
                {
                    return false;
                }
                return !eventObj.CombinedEvent.CardAllocation.OneOnly || cardPtr == 0;
            }
            else
            {
                if (cardPtr > 0)
                {
                    return false;
                }
                return !eventObj.CombinedEvent.CardAllocation.OneOnly || compPtr == 0;
            }
        }

        /// <summary>
        /// Creating and showing the box is a side effect, so a valid position becomes visible even
        /// when blank and then counts in the card lists, Validate and Save. Returns null for
        /// positions that do not apply and for blank boxes.
        /// </summary>
        public int? GetCardNumber(int compPtr, int cardPtr)
        {
            if (!CardNumberPointersApply(compPtr, cardPtr))
            {
                return null;
            }
            else
            {
                CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
                cardNumberRows[compPtr][cardPtr].Visible = true;
                return cardNumberRows[compPtr][cardPtr].Value;
            }
        }

        /// <summary>
        /// Ignored for positions that do not apply; otherwise creates and shows the box, then
        /// writes the number into it.
        /// </summary>
        public void SetCardNumber(int compPtr, int cardPtr, int cardNumber)
        {
            if (CardNumberPointersApply(compPtr, cardPtr))
            {
                CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
                cardNumberRows[compPtr][cardPtr].Visible = true;
                cardNumberRows[compPtr][cardPtr].Value = cardNumber;
            }
        }

        public bool Enabled
        {
            set
            {
                // Covers every existing box, hidden or not, and every add button.
                foreach (List<TextBoxCardNumber> row in cardNumberRows)
                {
                    foreach (TextBoxCardNumber tb in row)
                    {
                        tb.Enabled = value;
                    }
                }
                foreach (Button button in addCardCompetitors)
                {
                    button.Enabled = value;
                }
                addCardPerEntry.Enabled = value;
            }
        }

        /// <summary>
        /// Receives the column and box position of the box the user left, with its value, or null
        /// when it is blank.
        /// </summary>
        public delegate void CardNumberExitDelegate(int compPtr, int cardPtr, int? cardNumber);
    }
}
