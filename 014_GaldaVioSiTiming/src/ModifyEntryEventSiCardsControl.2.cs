/*
 * Builds and manages a grid of SI-Card number text boxes, grouped per competitor or per entry
 * slot, and maps it to an entry event's SiCard records. SetEvent must come first: it fixes the
 * allocation mode, then hides and clears every box. SetEntry and SetCompetitors then create, show
 * and fill boxes. Boxes are never removed from their lists, only hidden and reused, so Validate,
 * Save and the reading properties look only at visible boxes. When a box is exited, its (compPtr,
 * cardPtr) position is reported through an optional callback.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
	public class ModifyEntryEventSiCardsControl {

		/// <summary>
		/// Gives a one-element array holding the box's value, or an empty array when the box is
		/// blank; for example, a value of 2001234 gives {2001234}.
		/// </summary>
		public static int[] CardNumbersProposedFromSingle(TextBoxCardNumber textBox) {
			return textBox.Value.HasValue ? new int[] { textBox.Value.Value } : new int[0];
		}

		/// <summary>
		/// Makes one yes/no question for each card of a saved entry event whose number is absent
		/// from cardNumbersToSave and for which PunchesCombined(true) returns anything. A null or
		/// new entry event gives an empty array. Example: existing cards 100 and 200, saving {100},
		/// with punches on 200, gives one question about card 200.
		/// </summary>
		public static MultipleQuestion[] SiCardsBeingRemovedQuestions(EntryEvent entryEvent, int[] cardNumbersToSave) {
			var multipleQuestions = new List<MultipleQuestion>();
			if (entryEvent != null && !entryEvent.IsNewRecord) {
				foreach (SiCard siCard in entryEvent.SiCards) {
					if (!Array.Exists(cardNumbersToSave, delegate(int cardNumber) { return (cardNumber == siCard.CardNumber); })) {
						if (siCard.PunchesCombined(true).Length > 0)
							multipleQuestions.Add(new MultipleQuestion("SI-Card " + siCard.CardNumber + " has been removed from this entry but has data attached. Continue?", true, null, null));
					}
				}
			}
			return multipleQuestions.ToArray();
		}

		private View<SiTiming> view;
		private CardNumberExitDelegate cardNumberExitDelegate;

		/// <summary>
		/// These lists and blankLines run in parallel and are indexed by compPtr;
		/// cardNumberRows[compPtr][cardPtr] is one card box. All of them grow together, and only in
		/// CreateCardNumberTextBoxAsNeeded.
		/// </summary>
		private List<LayoutPanel> layoutPanelsForCards = new List<LayoutPanel>();
		private List<Button> addCardCompetitors = new List<Button>();
		private List<LayoutPanel> layoutRowsForCards = new List<LayoutPanel>();
		private List<List<TextBoxCardNumber>> cardNumberRows = new List<List<TextBoxCardNumber>>();

		private DataLabel cardAllocation;
		private LayoutPanel layoutColumnForCards;
		private Button addCardPerEntry;
		private List<Label> blankLines = new List<Label>();

		private Event eventObj;
		/// <summary>
		/// Display text per competitor, set by SetCompetitors and reset to null by SetEvent; while
		/// it is null, labels get no competitor suffix.
		/// </summary>
		private string[] compRepresentations = null;

		/// <summary>
		/// Only the heading, the column panel and the per-entry add button are created here; card
		/// boxes appear later on demand.
		/// </summary>
		public ModifyEntryEventSiCardsControl(View<SiTiming> view, LayoutBase layoutBase, CardNumberExitDelegate cardNumberExitDelegate = null) {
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
		/// Grows the grid by at most one group and one box. A group is added only when compPtr
		/// equals the current group count, and a box only when cardPtr equals that group's box
		/// count. Existing positions are left alone, so repeated calls are harmless. Callers must
		/// reach positions in order, because a compPtr above the group count makes the indexing
		/// below throw.
		/// </summary>
		private void CreateCardNumberTextBoxAsNeeded(int compPtr, int cardPtr) {
			if (cardNumberRows.Count == compPtr) {
				LayoutPanel layoutPanelForCard = new LayoutPanel(layoutColumnForCards, false);
				layoutPanelsForCards.Add(layoutPanelForCard);

				Button addCardCompetitor = new Button(layoutPanelForCard);
				addCardCompetitor.SetImage("Plus.gif");
				addCardCompetitor.Text = "Add SI-Card";
				addCardCompetitor.Visible = false;
				// The delegate captures this call's compPtr, so each group's button adds boxes to
				// its own group.
				addCardCompetitor.ClickDelegate = delegate() { AddCardCompetitor(compPtr); };
				addCardCompetitors.Add(addCardCompetitor);

				LayoutPanel layoutRowForCards = new LayoutPanel(layoutPanelForCard, true);
				layoutRowsForCards.Add(layoutRowForCards);
				List<TextBoxCardNumber> compCardNumberRows = new List<TextBoxCardNumber>();
				cardNumberRows.Add(compCardNumberRows);

				Label blankLine = new Label(layoutColumnForCards);
				blankLine.Visible = false;
				blankLines.Add(blankLine);
			}
			if (cardNumberRows[compPtr].Count == cardPtr) {
				TextBoxCardNumber cardNumberRow = new TextBoxCardNumber(layoutRowsForCards[compPtr]);
				cardNumberRow.Required = false;
				cardNumberRow.ExitDelegate = ExitCardNumber;
				cardNumberRows[compPtr].Add(cardNumberRow);

				// Only a group's first box carries a label.
				if (cardPtr == 0) {
					SetCardNumberTextBoxLabel(compPtr);
				}
			}
		}
		/// <summary>
		/// Does nothing until an event is set. Example: per-entry with several cards and compPtr 1
		/// gives "SI-Card2". Per-competitor with several cards, no specific competitor, three
		/// representations and compPtr 0 gives "SI-Cards 1".
		/// </summary>
		private void SetCardNumberTextBoxLabel(int compPtr) {
			if (eventObj != null) {
				string cardNumberTextBoxLabel = "SI-Card";
				if (eventObj.CombinedEvent.CardAllocation.PerEntry) {
					if (!eventObj.CombinedEvent.CardAllocation.OneOnly)
						cardNumberTextBoxLabel += (compPtr + 1);
				} else {
					if (!eventObj.CombinedEvent.CardAllocation.OneOnly)
						cardNumberTextBoxLabel += "s";
					if (compRepresentations != null && compRepresentations.Length > compPtr) {
						if (!eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
							cardNumberTextBoxLabel += " " + (compPtr + 1);
						else if (!string.IsNullOrEmpty(compRepresentations[compPtr]))
							cardNumberTextBoxLabel += " " + compRepresentations[compPtr];
					}
				}
				// In per-entry or one-card mode the text labels the first box. Otherwise it labels
				// the group's add button, so it heads the whole group.
				if (eventObj.CombinedEvent.CardAllocation.PerEntry || eventObj.CombinedEvent.CardAllocation.OneOnly) {
					cardNumberRows[compPtr][0].Label = cardNumberTextBoxLabel;
					addCardCompetitors[compPtr].Label = string.Empty;
				} else {
					addCardCompetitors[compPtr].Label = cardNumberTextBoxLabel;
					cardNumberRows[compPtr][0].Label = string.Empty;
				}
			}
		}

		/// <summary>
		/// Finds the exited box by reference. The break leaves only the inner loop, but a box lives
		/// in just one group, so the callback fires at most once.
		/// </summary>
		private void ExitCardNumber(TextBox tb) {
			if (cardNumberExitDelegate != null) {
				for (int compPtr = 0; compPtr < cardNumberRows.Count; compPtr++) {
					for (int cardPtr = 0; cardPtr < cardNumberRows[compPtr].Count; cardPtr++) {
						if (cardNumberRows[compPtr][cardPtr] == tb) {
							cardNumberExitDelegate(compPtr, cardPtr, cardNumberRows[compPtr][cardPtr].Value);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the first hidden first-box in any group. If every first box is already visible, a
		/// new group is appended.
		/// </summary>
		private void AddCardPerEntry() {
			view.RedrawSmoothly(delegate() {
				bool found = false;
				foreach (List<TextBoxCardNumber> compCardNumberRows in cardNumberRows) {
					if (!compCardNumberRows[0].Visible) {
						compCardNumberRows[0].Visible = true;
						found = true;
						break;
					}
				}
				if (!found) {
					CreateCardNumberTextBoxAsNeeded(cardNumberRows.Count, 0);
				}
			});
		}

		/// <summary>
		/// Shows the first hidden box in this competitor's group, or appends a new box when none is
		/// hidden.
		/// </summary>
		private void AddCardCompetitor(int compPtr) {
			view.RedrawSmoothly(delegate() {
				bool found = false;
				foreach (TextBoxCardNumber cardNumberRow in cardNumberRows[compPtr]) {
					if (!cardNumberRow.Visible) {
						cardNumberRow.Visible = true;
						found = true;
						break;
					}
				}
				if (!found) {
					CreateCardNumberTextBoxAsNeeded(compPtr, cardNumberRows[compPtr].Count);
				}
			});
		}

		/// <summary>
		/// Existing groups stay in place but are emptied, hidden and relabelled for the new event.
		/// The heading stays hidden until SetEntry.
		/// </summary>
		public void SetEvent(Event eventObj) {
			this.eventObj = eventObj;

			compRepresentations = null;

			if (eventObj != null)
				cardAllocation.Text = "SI-Card Allocation " + eventObj.CombinedEvent.CardAllocation.Legend(null);
			cardAllocation.Visible = false;

			for (int compPtr = 0; compPtr < cardNumberRows.Count; compPtr++) {
				SetCardNumberTextBoxLabel(compPtr);
				foreach (TextBoxCardNumber cardNumberRow in cardNumberRows[compPtr]) {
					cardNumberRow.Visible = false;
					cardNumberRow.Value = null;
					if (eventObj != null)
						cardNumberRow.CardTypesAllowed = eventObj.CardTypesAllowed;
				}
				addCardCompetitors[compPtr].Visible = false;
				blankLines[compPtr].Visible = false;
			}

			// The per-entry add button appears only when cards are allocated per entry and more
			// than one card is allowed.
			addCardPerEntry.Visible = this.eventObj != null && this.eventObj.CombinedEvent.CardAllocation.PerEntry && !this.eventObj.CombinedEvent.CardAllocation.OneOnly;
		}

		/// <summary>
		/// Needs SetEvent with a non-null event first, because eventObj is used without a check.
		/// With no master entry, placeholder representations are made for the event's minimum
		/// number of competitors.
		/// </summary>
		public void SetEntry(Entry entryMaster, EntryEvent entryEvent) {
			cardAllocation.Visible = true;

			List<string> compRepresentations = new List<string>();
			if (entryMaster == null) {
				for (int compNo = 1; compNo <= eventObj.CombinedEvent.MinNumberCompetitors; compNo++) {
					compRepresentations.Add(Competitor.CompetitorRepresentation(eventObj.CombinedEvent, null, BibNumberAndColour.NoBib, compNo, false));
				}
			} else {
				foreach (Competitor competitor in entryMaster.Competitors)
					compRepresentations.Add(competitor.CompetitorRepresentation(false));
			}
			SetCompetitors(compRepresentations.ToArray(), null);

			if (entryEvent != null) {
				// Each card goes into the first empty box of the group whose competitor matches
				// it, and boxes are created as the do-while loop steps cardPtr. Example:
				// competitor 0 with cards 11 and 12 puts 11 in [0][0]; for 12, [0][0] is full, so
				// [0][1] is created and filled. Cards matching no competitor are not shown.
				if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor) {
					foreach (SiCard siCard in entryEvent.SiCards) {
						for (int compPtr = 0; compPtr < entryMaster.Competitors.Length; compPtr++) {
							if (siCard.Competitor == entryMaster.Competitors[compPtr]) {
								int cardPtr = 0;
								bool ok;
								do {
									CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
									if (cardNumberRows[compPtr][cardPtr].Value == null) {
										cardNumberRows[compPtr][cardPtr].Value = siCard.CardNumber;
										cardNumberRows[compPtr][cardPtr].Visible = true;
										ok = true;
									} else
										ok = false;
									cardPtr++;
								} while (!ok);
							}
						}
					}
				} else {
					// Card i goes into the first box of group i. It is only made visible here in
					// per-entry mode, since SetCompetitors has already shown first boxes in
					// per-competitor mode.
					for (int compPtr = 0; compPtr < entryEvent.SiCards.Length; compPtr++) {
						CreateCardNumberTextBoxAsNeeded(compPtr, 0);
						cardNumberRows[compPtr][0].Value = entryEvent.SiCards[compPtr].CardNumber;
						if (eventObj.CombinedEvent.CardAllocation.PerEntry)
							cardNumberRows[compPtr][0].Visible = true;
					}
				}
			}

			// Per-entry mode always shows at least the first box. For a new entry, first boxes
			// left visible in later groups are hidden.
			if (eventObj.CombinedEvent.CardAllocation.PerEntry) {
				CreateCardNumberTextBoxAsNeeded(0, 0);
				cardNumberRows[0][0].Visible = true;

				if (entryEvent == null) {
					for (int compPtr = 1; compPtr < cardNumberRows.Count; compPtr++) {
						cardNumberRows[compPtr][0].Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Acts only in per-competitor mode, with one group per competitor.
		/// previousCompetitorNoRemoved is 1-based. From that competitor onward, each group takes
		/// the visible values of the next group, shifting cards up one place. Example: removing
		/// competitor 2 of 3 gives 2, so group 1 takes group 2's cards.
		/// </summary>
		public void SetCompetitors(string[] compRepresentations, int? previousCompetitorNoRemoved) {
			this.compRepresentations = compRepresentations;

			if (eventObj != null && !eventObj.CombinedEvent.CardAllocation.PerEntry) {
				for (int compPtr = 0; compPtr < compRepresentations.Length; compPtr++) {
					CreateCardNumberTextBoxAsNeeded(compPtr, 0);
					SetCardNumberTextBoxLabel(compPtr);
					cardNumberRows[compPtr][0].Visible = true;
					addCardCompetitors[compPtr].Visible = !eventObj.CombinedEvent.CardAllocation.OneOnly;
					layoutPanelsForCards[compPtr].Border = !eventObj.CombinedEvent.CardAllocation.OneOnly;
					blankLines[compPtr].Visible = !eventObj.CombinedEvent.CardAllocation.OneOnly;
					if (previousCompetitorNoRemoved.HasValue && compPtr >= previousCompetitorNoRemoved.Value - 1 && cardNumberRows.Count > compPtr + 1) {
						for (int cardPtr = 0; cardPtr < cardNumberRows[compPtr + 1].Count; cardPtr++) {
							if (cardNumberRows[compPtr + 1][cardPtr].Visible) {
								// A value is copied only when the source has one or the target box
								// already exists, so empty source boxes don't grow the group.
								if (cardNumberRows[compPtr + 1][cardPtr].Value != null || cardPtr < cardNumberRows[compPtr].Count) {
									CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
									cardNumberRows[compPtr][cardPtr].Visible = true;
									cardNumberRows[compPtr][cardPtr].Value = cardNumberRows[compPtr + 1][cardPtr].Value;
								}
							}
						}
						// Target boxes beyond the source group's size are hidden, so the group
						// ends up matching its source.
						for (int cardPtr = cardNumberRows[compPtr + 1].Count; cardPtr < cardNumberRows[compPtr].Count; cardPtr++) {
							cardNumberRows[compPtr][cardPtr].Visible = false;
						}
					}
				}
				// Groups past the new competitor count are hidden. Their values remain, but hidden
				// boxes are ignored when reading, validating and saving.
				for (int compPtr = compRepresentations.Length; compPtr < cardNumberRows.Count; compPtr++) {
					foreach (TextBoxCardNumber cardNumberRow in cardNumberRows[compPtr])
						cardNumberRow.Visible = false;
					addCardCompetitors[compPtr].Visible = false;
				}
			}
		}

		/// <summary>
		/// Visible boxes in group order, then box order, whether or not they hold a value.
		/// </summary>
		public TextBoxCardNumber[] CardNumberControlsInUse {
			get {
				List<TextBoxCardNumber> result = new List<TextBoxCardNumber>(0);
				foreach (List<TextBoxCardNumber> compRow in this.cardNumberRows) {
					foreach (TextBoxCardNumber cardNumber in compRow) {
						if (cardNumber.Visible)
							result.Add(cardNumber);
					}
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// Distinct values of visible boxes, in first-seen order; boxes holding 5, blank, 5 and 7
		/// give {5, 7}.
		/// </summary>
		public int[] AllVisibleNonNullCards {
			get {
				List<int> result = new List<int>();
				foreach (List<TextBoxCardNumber> compRow in this.cardNumberRows) {
					foreach (TextBoxCardNumber cardNumber in compRow) {
						if (cardNumber.Visible) {
							if (cardNumber.Value != null) {
								if (!result.Contains(cardNumber.Value.Value))
									result.Add(cardNumber.Value.Value);
							}
						}
					}
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// A repeated number is flagged on its second and later boxes and makes the result false.
		/// Each distinct number is looked up once through the helper. An error from the helper sets
		/// ValidationError on the box but does not change the return value.
		/// </summary>
		public bool Validate(GetSiCardUsesHelperDelegate getSiCardUsesHelper) {
			bool ok = true;
			List<int> cardNumbersUsed = new List<int>();
			foreach (List<TextBoxCardNumber> compRow in this.cardNumberRows) {
				foreach (TextBoxCardNumber cardNumber in compRow) {
					if (cardNumber.Visible) {
						if (cardNumber.Value != null) {
							if (cardNumbersUsed.Contains(cardNumber.Value.Value)) {
								cardNumber.ValidationError = "This is a duplicate SI-Card within this entry.";
								ok = false;
							} else {
								cardNumbersUsed.Add(cardNumber.Value.Value);

								SiCardUsesHelper siCardUsesHelper = getSiCardUsesHelper(cardNumber.Value.Value);
								if (!string.IsNullOrEmpty(siCardUsesHelper.Error)) {
									cardNumber.ValidationError = siCardUsesHelper.Error;
								}
							}
						}
					}
				}
			}
			return ok;
		}

		/// <summary>
		/// Each visible number reuses the entry event's SiCard with the same number, or gets a new
		/// one. In specific-competitor mode the group index picks the competitor.
		/// </summary>
		public void Save(DataTransaction transaction, EntryEvent entryEvent) {
			List<SiCard> siCardsSaved = new List<SiCard>();

			for (int compPtr = 0; compPtr < this.cardNumberRows.Count; compPtr++) {
				foreach (TextBoxCardNumber cardNumber in this.cardNumberRows[compPtr]) {
					if (cardNumber.Visible) {
						int? cardNumberInt = cardNumber.Value;
						if (cardNumberInt != null) {
							SiCard siCard = null;
							foreach (SiCard ecard in entryEvent.SiCards) {
								if (ecard.CardNumber == cardNumber.Value) {
									siCard = ecard;
									break;
								}
							}
							if (siCard == null)
								siCard = new SiCard(entryEvent, cardNumber.Value.Value);

							if (entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
								siCard.Competitor = entryEvent.Entry.Competitors[compPtr];

							siCardsSaved.Add(siCard);
						}
					}
				}
			}

			// Existing cards whose numbers no longer appear in any visible box are deleted through
			// DeleteAndReassignDownloadsAndPunches within the transaction.
			foreach (SiCard siCard in entryEvent.SiCards) {
				if (!siCardsSaved.Contains(siCard)) {
					siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
				}
			}
		}

		/// <summary>
		/// Says whether a position has meaning in the current mode. Per-competitor mode needs
		/// compPtr inside the representations, and only cardPtr 0 in one-card mode. Per-entry mode
		/// allows only first boxes, and only group 0 in one-card mode. An event must be set, and
		/// per-competitor mode also needs representations.
		/// </summary>
		private bool CardNumberPointersApply(int compPtr, int cardPtr) {
			if (!eventObj.CombinedEvent.CardAllocation.PerEntry) {
				if (compPtr >= compRepresentations.Length)
					return false;

				return !eventObj.CombinedEvent.CardAllocation.OneOnly || cardPtr == 0;
			} else {
				if (cardPtr > 0)
					return false;

				return !eventObj.CombinedEvent.CardAllocation.OneOnly || compPtr == 0;
			}
		}
		/// <summary>
		/// Besides reading, this creates and shows the box; positions that don't apply give null.
		/// </summary>
		public int? GetCardNumber(int compPtr, int cardPtr) {
			if (!CardNumberPointersApply(compPtr, cardPtr)) {
				return null;
			}

			CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
			cardNumberRows[compPtr][cardPtr].Visible = true;

			return cardNumberRows[compPtr][cardPtr].Value;
		}
		/// <summary>
		/// Positions that don't apply are silently ignored.
		/// </summary>
		public void SetCardNumber(int compPtr, int cardPtr, int cardNumber) {
			if (CardNumberPointersApply(compPtr, cardPtr)) {
				CreateCardNumberTextBoxAsNeeded(compPtr, cardPtr);
				cardNumberRows[compPtr][cardPtr].Visible = true;

				cardNumberRows[compPtr][cardPtr].Value = cardNumber;
			}
		}

		/// <summary>
		/// Applies to every box, including hidden ones, and to both kinds of add button.
		/// </summary>
		public bool Enabled {
			set {
				foreach (List<TextBoxCardNumber> compRow in cardNumberRows) {
					foreach (TextBoxCardNumber cardNumber in compRow)
						cardNumber.Enabled = value;
				}
				foreach (Button addCardCompetitor in addCardCompetitors)
					addCardCompetitor.Enabled = value;
				addCardPerEntry.Enabled = value;
			}
		}

		/// <summary>
		/// cardNumber is the exited box's value, null when the box is blank.
		/// </summary>
		public delegate void CardNumberExitDelegate(int compPtr, int cardPtr, int? cardNumber);
		public delegate SiCardUsesHelper GetSiCardUsesHelperDelegate(int cardNumber);
	}
}
