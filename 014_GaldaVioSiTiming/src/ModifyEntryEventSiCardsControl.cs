/*
 * Keeps a grid of SI-Card number boxes for one entry in an event, with one row per competitor or
 * per card, and shows or hides boxes according to the event's card allocation flags PerEntry,
 * OneOnly and SpecificCompetitor. Rows and boxes are created lazily and are hidden rather than
 * removed, so visibility is the state every reader relies on: Validate, Save,
 * CardNumberControlsInUse and AllVisibleNonNullCards look only at visible boxes. SetEvent is
 * called first to clear labels and hide everything. SetEntry then builds rows through
 * SetCompetitors and fills them from the entry's saved cards, because it dereferences the event
 * without a null check.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.SiTiming;


namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Creates a control suitable for inserting cards into an
	/// entry
	/// </summary>
	public class ModifyEntryEventSiCardsControl<T> where T : DataTableCacheGetSingleton
	{
		private View<SiTiming, SiTimingDatabase, T> view;
		private CardNumberExitDelegate cardNumberExitDelegate;
		private Event eventObj;
		private string[] compRepresentations;

		/// <summary>
		/// These five lists are parallel and indexed by competitor row.
		/// CreateCardNumberTextBoxAsNeeded appends to all of them together, so they always have the
		/// same length.
		/// </summary>
		private List<LayoutPanel> layoutPanelsForCards = new List<LayoutPanel>();
		private List<Button> addCardCompetitors = new List<Button>();
		private List<LayoutPanel> layoutRowsForCards = new List<LayoutPanel>();
		private List<List<TextBoxCardNumber>> cardNumberRows = new List<List<TextBoxCardNumber>>();
		private List<Label> blankLines = new List<Label>();
		DataLabel cardAllocation;
		LayoutPanel layoutColumnForCards;
		Button addCardPerEntry;

		public delegate void CardNumberExitDelegate(int compPtr, int cardPtr, int? cardNumber);

		public static int[] CardNumbersProposedFromSingle(TextBoxCardNumber textBox)
		{
			// Gives a one-element array when the box holds a number and an empty array otherwise,
			// so callers can pass the result straight to SiCardsBeingRemovedQuestions.
			return (textBox.Value != null ? new int[] { textBox.Value.Value } : new int[ 0 ]);			
		}

		public static MultipleQuestion[] SiCardsBeingRemovedQuestions(EntryEvent entryEvent, int[] cardNumbersToSave)
		{
			List<MultipleQuestion> questions = new List<MultipleQuestion>();
			// New entries have no stored cards, so they produce no questions; a null entry also
			// gives an empty array.
			if (entryEvent != null && !entryEvent.IsNewRecord)
			{
				foreach (SiCard siCard in entryEvent.SiCards)
				{
					// A question is raised only for a stored card that is missing from the numbers
					// to save and has punches. For example, with stored cards 100 and 200 and
					// cardNumbersToSave of [200], one question is raised, and only if card 100 has
					// punches.
					if (!Array.Exists(cardNumbersToSave, cardNumber => cardNumber == siCard.CardNumber) && siCard.PunchesCombined(true).Length > 0)
					{
						questions.Add(new MultipleQuestion("SI-Card " + siCard.CardNumber.ToString() + " has been removed from this entry but has data attached. Continue?", true, null, null));
					}
				}
			}
			return questions.ToArray();
		}
		
		#region Initialisation

		public ModifyEntryEventSiCardsControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase, CardNumberExitDelegate cardNumberExitDelegate = null)
		{
			this.view = view;
			this.cardNumberExitDelegate = cardNumberExitDelegate;
			this.cardAllocation = new DataLabel(layoutBase);
			this.cardAllocation.SetFont(Label.FontType.Title);
			// This single vertical column holds every competitor panel and blank line; rows are
			// added to it later, so none exist after construction.
			this.layoutColumnForCards = new LayoutPanel(layoutBase, false);
			this.addCardPerEntry = new Button(layoutBase);
			this.addCardPerEntry.SetImage("Plus.gif");
			this.addCardPerEntry.Text = "Add SI-Card";
			this.addCardPerEntry.ClickDelegate = AddCardPerEntry;
		}
		
		#endregion

		#region Private Methods

		private void CreateCardNumberTextBoxAsNeeded(int compPtr, int cardPtr)
		{
			// Rows and boxes are only appended, never inserted. The method acts only when compPtr
			// equals the current row count or cardPtr equals that row's box count. Callers must
			// therefore step pointers one at a time, because a pointer past the end skips creation
			// and the indexing below would go out of range.
			if (this.cardNumberRows.Count == compPtr)
			{
				// Need to add in a new competitor row
				
				// Add vertial panels for cards
				this.layoutPanelsForCards.Add(new LayoutPanel(this.layoutColumnForCards, false));
				// Buttons for adding new card for particular competitor
				Button addCardCompetitor = new Button(this.layoutPanelsForCards[compPtr]);
				addCardCompetitor.SetImage("Plus.gif");
				addCardCompetitor.Text = "Add SI-Card";
				addCardCompetitor.Visible = false;
				// The lambda captures this call's compPtr, so each competitor's button adds cards
				// to its own row.
				addCardCompetitor.ClickDelegate = () => { AddCardCompetitor(compPtr); };
				this.addCardCompetitors.Add(addCardCompetitor);

				// Add horizontal panels for a competitor
				this.layoutRowsForCards.Add(new LayoutPanel(this.layoutPanelsForCards[compPtr], true));
				// Add entry into list to be built
				this.cardNumberRows.Add(new List<TextBoxCardNumber>());
				// Add blank line so there is a difference between competitors
				Label blankLine = new Label(this.layoutColumnForCards);
				blankLine.Visible = false;
				this.blankLines.Add(blankLine);
			}
			// Check if we need to add another card number textbox for a single competitor
			if (this.cardNumberRows[compPtr].Count == cardPtr)
			{
				TextBoxCardNumber textBox = new TextBoxCardNumber(this.layoutRowsForCards[compPtr]);
				textBox.Required = false;
				textBox.ExitDelegate = ExitCardNumber;
				this.cardNumberRows[compPtr].Add(textBox);
				if (cardPtr == 0)
				{
					// Only the first box in a row carries a label; the other boxes sit beside it
					// unlabelled.
					SetCardNumberTextBoxLabel(compPtr);
				}
			}
		}

        /// <summary> Sets label on the text box representing the card number according to what is required in the settings. </summary>
        private void SetCardNumberTextBoxLabel(int compPtr)
        {
            if (this.eventObj != null)
            {
                string labelText = "SI-Card";
                if (this.eventObj.CombinedEvent.CardAllocation.PerEntry)
                {
                    // 1st
                    if (!this.eventObj.CombinedEvent.CardAllocation.OneOnly)
                    {
                        // No space is added here, so the second per-entry box is labelled
                        // "SI-Card2".
                        labelText += (compPtr + 1).ToString();
                    }
                }
                else
                {
                    // Any
                    if (!this.eventObj.CombinedEvent.CardAllocation.OneOnly)
                    {
                        labelText += "s";
                    }
                    // Without representations, which is the state after SetEvent, the label has no
                    // suffix. Otherwise, for example, with multiple cards, no specific competitor
                    // and compPtr 0, it becomes "SI-Cards 1".
                    if (this.compRepresentations != null && this.compRepresentations.Length > compPtr)
                    {
                        if (!this.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
                        {
                            labelText += " " + (compPtr + 1).ToString();
                        }
                        else if (!String.IsNullOrEmpty(this.compRepresentations[compPtr]))
                        {
                            labelText += " " + this.compRepresentations[compPtr];
                        }
                    }
                }
                // In single-box layouts the label goes on the first box. In
                // multi-card-per-competitor layouts it goes on the add button, which was created
                // in the competitor panel ahead of the row of boxes, so it heads the whole row.
                if (this.eventObj.CombinedEvent.CardAllocation.PerEntry || this.eventObj.CombinedEvent.CardAllocation.OneOnly)
                {
                    this.cardNumberRows[compPtr][0].Label = labelText;
                    this.addCardCompetitors[compPtr].Label = string.Empty;
                }
                else
                {
                    this.addCardCompetitors[compPtr].Label = labelText;
                    this.cardNumberRows[compPtr][0].Label = string.Empty;
                }
            }
        }

		private void ExitCardNumber(TextBox tb)
		{
			// Need to find which card number entered
            if (this.cardNumberExitDelegate != null)
            {
                for (int compPtr = 0; compPtr < cardNumberRows.Count; compPtr++)
                {
                    for (int cardPtr = 0; cardPtr < cardNumberRows[compPtr].Count; cardPtr++)
                    {
                        // The box is matched by reference, and its row and column index are passed
                        // to the delegate, not the box itself.
                        if (object.ReferenceEquals(cardNumberRows[compPtr][cardPtr], tb))
                        {
                            cardNumberExitDelegate(compPtr, cardPtr, this.cardNumberRows[compPtr][cardPtr].Value);
                            break;
                        }
                    }
                }
            }
		}
		
		#endregion

		#region Button delegates

		// One card per entry options
		private void AddCardPerEntry()
		{
			// In per-entry mode each card is box 0 of its own row. A hidden row is reused first,
			// and a new row is appended only when every first box is already visible.
			this.view.RedrawSmoothly(() =>
			{
				bool newCardUsed = false;
				foreach (List<TextBoxCardNumber> cardsPerCompetitor in this.cardNumberRows)
				{
					// Find less visible schedule block and make visible
					if (!cardsPerCompetitor[0].Visible)
					{
						cardsPerCompetitor[0].Visible = true;
						newCardUsed = true;
						break;
					}
				}
				if (!newCardUsed)
				{
					CreateCardNumberTextBoxAsNeeded(this.cardNumberRows.Count, 0);
				}
			});
		}
			
		// Card(s) per competitor options
		private void AddCardCompetitor(int compPtr)
		{
			// Reuses the first hidden box in this competitor's row before appending a new box at
			// the end of the row.
			this.view.RedrawSmoothly(() =>
			{
				bool newCardUsed = false;
				foreach (TextBoxCardNumber schedBlockOffset in this.cardNumberRows[compPtr])
				{
					// Find less visible schedule block and make visible
					if (!schedBlockOffset.Visible)
					{
						schedBlockOffset.Visible = true;
						newCardUsed = true;
						break;
					}
				}
				if (!newCardUsed)
				{
					CreateCardNumberTextBoxAsNeeded(compPtr, this.cardNumberRows[compPtr].Count);
				}
			});
		}
		
		#endregion

		#region Control's Functionality

		/// <summary>
		/// Sets the event and hides the existing SI-Card controls
		/// </summary>
		public void SetEvent(Event eventObj)
		{
			// Set event
			this.eventObj = eventObj;
			// Competitor names are cleared, so the labels set in the loop below carry no
			// competitor suffix until SetCompetitors is called again.
			this.compRepresentations = null;
			if (eventObj != null)
			{
				this.cardAllocation.Text = "SI-Card Allocation " + eventObj.CombinedEvent.CardAllocation.Legend();
			}
			// The allocation title stays hidden until SetEntry shows it.
			this.cardAllocation.Visible = false;
			
			for (int compPtr = 0; compPtr < this.cardNumberRows.Count; compPtr++)
			{
				SetCardNumberTextBoxLabel(compPtr);
				foreach (TextBoxCardNumber schedBlockOffset in this.cardNumberRows[compPtr])
				{
					// Boxes are hidden but keep their values, so later code that tests Value can
					// still see numbers left from earlier use.
					schedBlockOffset.Visible = false;
					if (eventObj != null)
					{
						schedBlockOffset.CardTypesAllowed = eventObj.CardTypesAllowed;
					}
				}
				this.addCardCompetitors[compPtr].Visible = false;
				this.blankLines[compPtr].Visible = false;
			}
			// The per-entry add button is only useful when an entry may hold several cards that
			// are not tied to competitors.
			this.addCardPerEntry.Visible = this.eventObj != null && this.eventObj.CombinedEvent.CardAllocation.PerEntry && !this.eventObj.CombinedEvent.CardAllocation.OneOnly;
		}
	
		/// <summary>
		/// Shows the appropriate SI-Cards controls, updates with the card numbers allocated (if entry exists)
		/// </summary>
		public void SetEntry(Entry entryMaster, EntryEvent entryEvent)
		{
			this.cardAllocation.Visible = true;

            // Get representations of competitors to create competitors
            List<string> competitorReps = new List<string>();
            // With no entry, placeholder names are built for the event's minimum number of
            // competitors, so a new entry still gets one row per expected competitor.
            if (entryMaster == null)
            {
                // No entry object, either new entry or anonymous competitor
                for (int competitorNo = 1; competitorNo <= this.eventObj.CombinedEvent.MinNumberCompetitors; competitorNo++)
                {
                    competitorReps.Add(Competitor.CompetitorRepresentation(this.eventObj.CombinedEvent, null, BibNumberAndColour.NoBib, competitorNo, false));
                }
            }
            else
            {
                // Get list from the entry's competitors
                foreach (Competitor competitorObj in entryMaster.Competitors)
                {
                    competitorReps.Add(competitorObj.CompetitorRepresentation(false));
                }
            }
            this.SetCompetitors(competitorReps.ToArray());

            // Add in all card numbers if they exist
			if (entryEvent != null)
			{
				// Here each stored card goes into the first empty box of the row for its
				// competitor, and boxes are created as the pointer advances. For example, if
				// competitor 0 has cards A and B, A fills box 0, and B finds box 0 filled and goes
				// into box 1, which is created on demand. This branch relies on entryMaster being
				// non-null.
				if (this.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
				{
					foreach (SiCard siCard in entryEvent.SiCards)
					{
						for (int compPtr = 0; compPtr < entryMaster.Competitors.Length; compPtr ++)
						{
							if (siCard.Competitor == entryMaster.Competitors[compPtr])
							{
								int cardPtr = 0;
								bool ptrFound = false;
								do
								{
									CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
									if (this.cardNumberRows[compPtr][cardPtr].Value == null)
									{
										this.cardNumberRows[compPtr][cardPtr].Value = siCard.CardNumber;
										this.cardNumberRows[compPtr][cardPtr].Visible = true;
										ptrFound = true;
									}
									cardPtr ++;
									
								}while (!ptrFound);
							}
						}
					}
				}
				else
				{
					// Card i goes into box 0 of row i. The box is made visible here only in
					// per-entry mode; otherwise visibility stays as SetCompetitors left it.
					for (int compPtr = 0; compPtr < entryEvent.SiCards.Length; compPtr ++)
					{
						this.CreateCardNumberTextBoxAsNeeded(compPtr, 0);
						this.cardNumberRows[compPtr][0].Value = entryEvent.SiCards[compPtr].CardNumber;
						if (eventObj.CombinedEvent.CardAllocation.PerEntry)
						{
							this.cardNumberRows[compPtr][0].Visible = true;
						}
					}
				}
			}
            // One per entry text box
			if (eventObj.CombinedEvent.CardAllocation.PerEntry)
			{
				// Per-entry mode always shows at least one box, even when the entry has no cards.
				this.CreateCardNumberTextBoxAsNeeded(0, 0);
				this.cardNumberRows[0][0].Visible = true;

                // When there is no stored entry, rows left visible from earlier use are hidden, so
                // exactly one box shows.
                if (entryEvent == null)
                {
                    // If no entry then just one visible
                    for (int tb = 1; tb < this.cardNumberRows.Count; tb++)
                    {
                        this.cardNumberRows[tb][0].Visible = false;
                    }
                }
			}
		}

		public void SetCompetitors(string[] compRepresentations, int? previousCompetitorNoRemoved = null)
		{
			this.compRepresentations = compRepresentations;

			// Make sure of text box for each competitor, if needed
            if (this.eventObj != null)
            {
                // Rows per competitor exist only when cards are not per entry; in per-entry mode
                // this method only stores the names.
                if (!eventObj.CombinedEvent.CardAllocation.PerEntry)
                {
                    for (int compPtr = 0; compPtr < compRepresentations.Length; compPtr++)
                    {
                        this.CreateCardNumberTextBoxAsNeeded(compPtr, 0);
                        SetCardNumberTextBoxLabel(compPtr);
                        this.cardNumberRows[compPtr][0].Visible = true;
                        this.addCardCompetitors[compPtr].Visible = !eventObj.CombinedEvent.CardAllocation.OneOnly;
                        this.layoutPanelsForCards[compPtr].Border = !eventObj.CombinedEvent.CardAllocation.OneOnly;
                        this.blankLines[compPtr].Visible = !eventObj.CombinedEvent.CardAllocation.OneOnly;
                        // If a competitor has been removed, competitor values move along
                        if (previousCompetitorNoRemoved != null && compPtr >= (previousCompetitorNoRemoved - 1) && this.cardNumberRows.Count > compPtr + 1)
                        {
                            for (int cardPtr = 0; cardPtr < cardNumberRows[compPtr + 1].Count; cardPtr++)
                            {
                                if (this.cardNumberRows[compPtr + 1][cardPtr].Visible)
                                {
                                    // Visible boxes are moved up, empty ones too, so a box at
                                    // this level does not keep what it held before.
                                    if (this.cardNumberRows[compPtr + 1][cardPtr].Value != null || cardPtr < this.cardNumberRows[compPtr].Count)
                                    {
                                        this.CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
                                        this.cardNumberRows[compPtr][cardPtr].Visible = true;
                                        this.cardNumberRows[compPtr][cardPtr].Value = this.cardNumberRows[compPtr + 1][cardPtr].Value;
                                    }
                                }
                            }
                            // Now need to double check extra card rows at this level are hidden
                            for (int cardPtr = this.cardNumberRows[compPtr + 1].Count; cardPtr < this.cardNumberRows[compPtr].Count; cardPtr++)
                            {
                                this.cardNumberRows[compPtr][cardPtr].Visible = false;
                            }
                        }
                    }
                    // Rows beyond the current competitor count are hidden together with their add
                    // buttons, and their boxes keep their values.
                    for (int compPtr = compRepresentations.Length; compPtr < this.cardNumberRows.Count; compPtr++)
                    {
                        foreach (TextBoxCardNumber cardNumber in this.cardNumberRows[compPtr])
                        {
                            cardNumber.Visible = false;
                        }
                        this.addCardCompetitors[compPtr].Visible = false;
                    }
                }
            }
		}
		
        #endregion

		public TextBoxCardNumber[] CardNumberControlsInUse
		{
			get
			{
				// Visible boxes are returned in row order and then in card order within each row,
				// whether or not they hold a number.
				List<TextBoxCardNumber> cardNumbersInUse = new List<TextBoxCardNumber>(0);
				foreach (List<TextBoxCardNumber> row in this.cardNumberRows)
				{
					foreach (TextBoxCardNumber cardNumber in row)
					{
						if (cardNumber.Visible)
						{
							cardNumbersInUse.Add(cardNumber);
						}
					}
				}
				return cardNumbersInUse.ToArray();
			}
		}
		
		public int[] AllVisibleNonNullCards
		{
			get
			{
				List<int> cardNumbers = new List<int>();
				foreach (List<TextBoxCardNumber> row in this.cardNumberRows)
				{
					foreach (TextBoxCardNumber cardNumber in row)
					{
						// Hidden boxes are ignored even if they still hold a value, and repeated
						// numbers appear once, in first-seen order.
						if (cardNumber.Visible && cardNumber.Value != null)
						{
							if (!cardNumbers.Contains(cardNumber.Value.Value))
							{
								cardNumbers.Add(cardNumber.Value.Value);
							}
						}
					}
				}
				return cardNumbers.ToArray();
			}
		}
		
		public delegate SiCardUsesHelper GetSiCardUsesHelperDelegate(int cardNumber);

		/// <summary>
		/// Checks the data entered as valid.  Checks for duplicates.
		/// </summary>
		public bool Validate(GetSiCardUsesHelperDelegate getSiCardUsesHelper)
		{
			// Only duplicates make the result false. For example, with visible boxes 5, 7 and 5,
			// the third box is flagged and the result is false. The helper is called once for 5
			// and once for 7, and any error it reports is shown on the box without changing the
			// result.
			bool valid = true;
			List<int> cardNumbers = new List<int>();
			SiCardUsesHelper cardUsesHelper;
			
			foreach (List<TextBoxCardNumber> row in this.cardNumberRows)
			{
				foreach (TextBoxCardNumber cardNumberTextBox in row)
				{
					if (cardNumberTextBox.Visible)
					{
						if (cardNumberTextBox.Value != null)
						{
							if (cardNumbers.Contains(cardNumberTextBox.Value.Value))
							{
								cardNumberTextBox.ValidationError = "This is a duplicate SI-Card within this entry.";
								valid = false;
							}
							else
							{
								cardNumbers.Add(cardNumberTextBox.Value.Value);
								cardUsesHelper = getSiCardUsesHelper(cardNumberTextBox.Value.Value);
								if (!String.IsNullOrEmpty(cardUsesHelper.Error))
								{
									cardNumberTextBox.ValidationError = cardUsesHelper.Error;
								}
							}
						}
					}
				}
			}
			return valid;
		}

		public void Save(DataTransaction transaction, EntryEvent entryEvent)
		{
			List<SiCard> siCardsSaved = new List<SiCard>();
			for (int compPtr = 0; compPtr < this.cardNumberRows.Count; compPtr++)
			{
				foreach (TextBoxCardNumber cardNumberTextBox in this.cardNumberRows[compPtr])
				{
					if (cardNumberTextBox.Visible)
					{
						if (cardNumberTextBox.Value != null)
						{
							SiCard siCardObj = null;
							// An existing card with the same number is reused, so its stored data
							// stays attached; otherwise a new card object is made for this entry
							// event.
							foreach (SiCard siCardToSearch in entryEvent.SiCards)
							{
								if (siCardToSearch.CardNumber == cardNumberTextBox.Value)
								{
									siCardObj = siCardToSearch;
									break;
								}
							}
							// If cannot find then create new one
							if (siCardObj == null)
							{
								siCardObj = new SiCard(entryEvent, cardNumberTextBox.Value.Value);
							}
							// Valid competitor possible based on layout of page
							if (entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
							{
								// The row index is used as the index into the entry's competitors.
								// This relies on rows matching that array's order, as SetEntry and
								// SetCompetitors build them.
								siCardObj.Competitor = entryEvent.Entry.Competitors[compPtr];
							}

							siCardsSaved.Add(siCardObj);
						}
					}
				}
			}
			
			// Delete cards not used anymore
			foreach (SiCard siCard in entryEvent.SiCards)
			{
				// Every stored card with no visible box holding its number is deleted within the
				// transaction.
				if (!siCardsSaved.Contains(siCard))
				{
					siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
				}
			}
		}

		/// <summary>
		/// Check that pointer for CardNumberControls exists (essentially a fix for one off functionality with
		/// the control)
		/// </summary>
		private bool CardNumberPointersApply(int compPtr, int cardPtr)
		{
			// Gives the positions that exist in the current layout. In per-competitor mode the row
			// must be within the competitor count, and with OneOnly only box 0 counts. In
			// per-entry mode only box 0 of each row counts, and with OneOnly only row 0. This
			// reads compRepresentations, so in per-competitor mode SetCompetitors must have been
			// called after SetEvent.
			if (!this.eventObj.CombinedEvent.CardAllocation.PerEntry)
			{
				// Check existing values based on competitor no
				if (compPtr >= this.compRepresentations.Length)
				{
					return false;
				}
				else
				{
					// Only need the first control for this case to work
					return (!eventObj.CombinedEvent.CardAllocation.OneOnly || cardPtr == 0);
				}
			}
			else
			{
				if (cardPtr > 0)
				{
					return false;
				}
				else
				{
					return (!eventObj.CombinedEvent.CardAllocation.OneOnly || compPtr == 0);
				}
			}
		}

		public int? GetCardNumber(int compPtr, int cardPtr)
		{
			if (CardNumberPointersApply(compPtr, cardPtr))
			{
				// As soon as reference a control, expand page if needed
				this.CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
				this.cardNumberRows[compPtr][cardPtr].Visible = true;
				return this.cardNumberRows[compPtr][cardPtr].Value;
			}
			return null;
		}

		public void SetCardNumber(int compPtr, int cardPtr, int cardNumber)
		{
			// Positions outside the layout are ignored without error. Valid ones are created on
			// demand, so the sequential-pointer rule of CreateCardNumberTextBoxAsNeeded still
			// applies.
			if (CardNumberPointersApply(compPtr, cardPtr))
			{
				// As soon as reference a control, expand page if needed
				this.CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
				this.cardNumberRows[compPtr][cardPtr].Visible = true;
				this.cardNumberRows[compPtr][cardPtr].Value = cardNumber;
			}
		}

		public bool Enabled
		{
			set
			{
				// Only the text boxes and the per-entry add button follow the value.
				foreach (List<TextBoxCardNumber> row in this.cardNumberRows)
				{
					foreach (TextBoxCardNumber cardNumberTextBox in row)
					{
						cardNumberTextBox.Enabled = value;
					}
				}
				foreach (Button addCardCompetitor in this.addCardCompetitors)
				{
					addCardCompetitor.Enabled = true;	// controlled by Card Allocation
				}
				this.addCardPerEntry.Enabled = value;
			}
		}
	}
}
