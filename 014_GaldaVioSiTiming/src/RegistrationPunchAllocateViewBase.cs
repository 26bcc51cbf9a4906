/*
 * Runs a view that registers SI-Cards to entries. A derived view picks an entry, builds a
 * CompetitorAssignTo through CompetitorsAvailableToAddTo and passes it to SetAssignInProgress.
 * After that, card punches are checked by CanProcessPunch and collected by ProcessPunch. Once
 * enough punches have arrived (one, unless batching is on), AssignCards checks them against the
 * cards the assignment expects, rebuilds the assignment from refreshed data and asks any replace
 * questions; then, inside a transaction, AllocateCard writes bib numbers and SiCard rows. Each
 * success joins a short on-screen history, and NextAssign hands control back. DelayedBuild must
 * run before OpenViewShowData, and CreateAssignInProgressControls before any assignment is set,
 * because both create state the later calls use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Derived views tune behaviour through the abstract flags: whether all needed cards are
	/// punched before allocating, whether mismatching future events exclude a competitor, whether
	/// unknown cards are offered as replacements, whether other uses of a card are reassigned, and
	/// whether holders that already have cards are rejected.
	/// </summary>
	public abstract class RegistrationPunchAllocateViewBase : RegsitrationPunchViewBase
	{
		protected abstract SerialPortConnectionControl[] CreateExtraTopConnectionControls();
		protected abstract SerialPortConnectionControl[] CreateExtraCheckboxes();

		/// <summary>
		/// Extra text appended to the connection summary when the port opens.
		/// </summary>
		protected abstract string[] ExtraConnectionLegends { get; }

		protected abstract bool AllocateAllCardsPossibleAtOnce { get; }
		protected abstract bool BlockOnFutureEvents { get; }
		protected abstract bool OfferReplaceCards { get; }
		protected abstract bool ReassignExistingCardUses { get; }
		protected abstract bool OnlyWantUnassignedCompetitors { get; }

		/// <summary>
		/// How many of the most recent saved allocations RefreshHistory shows in the history grid.
		/// </summary>
		private const int NumberHistoryToDisplay = 5;
		/// <summary>
		/// Every successful allocation since the view was last opened; OpenViewShowData clears it,
		/// and only its tail is displayed.
		/// </summary>
		private List<SavedPunch> punchesSaved;

		/// <summary>
		/// Pairs the assignments an entry can offer with a flag that is set when any future event's
		/// existing cards did not match the reference allocation, so a derived view can see that
		/// mismatches held candidates back.
		/// </summary>
		protected class CompetitorAssignToResults
		{
			private CompetitorAssignTo[] competitorsAssignTo;
			private bool futureEventsBlocking;

			public CompetitorAssignToResults(CompetitorAssignTo[] competitorsAssignTo, bool futureEventsBlocking)
			{
				this.competitorsAssignTo = competitorsAssignTo;
				this.futureEventsBlocking = futureEventsBlocking;
			}

			public CompetitorAssignTo[] CompetitorAssignTo
			{
				get { return this.competitorsAssignTo; }
			}

			public bool FutureEventsBlocking
			{
				get { return this.futureEventsBlocking; }
			}
		}

		/// <summary>
		/// One candidate allocation: the entry, the competitor (null when cards belong to the whole
		/// entry), the entry events that will receive the cards, and one slot per expected card,
		/// where a number means an already allocated card and null means a free hire slot.
		/// </summary>
		protected class CompetitorAssignTo
		{
			private Event eventObj;
			private Entry entryMaster;
			private Competitor competitor;
			private EntryEvent[] entryEventsAddTo;
			private int?[] cardNumbersNeeded;
			private string extraMessage;

			public CompetitorAssignTo(Event eventObj, Entry entryMaster, Competitor competitor, EntryEvent[] entryEventsAddTo, int?[] cardNumbersNeeded, string extraMessage = null)
			{
				this.eventObj = eventObj;
				this.entryMaster = entryMaster;
				this.competitor = competitor;
				this.entryEventsAddTo = entryEventsAddTo;
				this.cardNumbersNeeded = cardNumbersNeeded;
				this.extraMessage = extraMessage;
			}

			public Entry EntryMaster
			{
				get { return this.entryMaster; }
			}

			public Competitor Competitor
			{
				get { return this.competitor; }
			}

			public EntryEvent[] EntryEventsAddTo
			{
				get { return this.entryEventsAddTo; }
			}

			public int?[] CardNumbersNeeded
			{
				get { return this.cardNumbersNeeded; }
			}

			public string ExtraMessage
			{
				get { return this.extraMessage; }
			}

			/// <summary>
			/// Walks the entry events in order and returns the first bib that has a number. With no
			/// events it returns NoBib; if no event has a number, the last event's result is
			/// returned.
			/// </summary>
			public BibNumberAndColour BibNumberForDisplay(bool forPublic)
			{
				BibNumberAndColour bibNumber = BibNumberAndColour.NoBib;
				foreach (EntryEvent ee in this.entryEventsAddTo)
				{
					bibNumber = SiCard.BibNumberForDisplay(ee, this.competitor, forPublic);
					if (!String.IsNullOrEmpty(bibNumber.Number))
						break;
				}

				return bibNumber;
			}

			/// <summary>
			/// Builds the '; '-joined summary shown in the assignment label and the history grid.
			/// It covers the bib, names, member position and card for team entries, gender and
			/// birth date, category, club and country, then course and class for the current event.
			/// </summary>
			public string EntryDetailsForDisplay
			{
				get
				{
					List<string> details = new List<string>();

					if (this.eventObj.BibNumberApplies(false))
					{
						string bibForDisplay = this.BibNumberForDisplay(false).Number;
						if (!String.IsNullOrEmpty(bibForDisplay))
							details.Add(SiCard.BibNumberTypeLabel(this.eventObj, false) + ": " + bibForDisplay);
					}

					// A null competitor means the cards go to the whole entry, so the entry's
					// listing name stands in for any personal details.
					if (this.competitor == null)
					{
						details.Add(this.entryMaster.CombinedEvent.NameStyleType.EntryNameForListing(entryMaster));
					}
					else
					{
						if (this.entryMaster.CombinedEvent.NameStyleType.UseCompetitorNames)
						{
							details.Add(this.competitor.NameForDisplay);

							if (this.entryMaster.CombinedEvent.NameStyleType.UseEntryNames(this.entryMaster.Competitors.Length) && !String.IsNullOrEmpty(this.entryMaster.EntryName))
								details.Add(this.entryMaster.EntryName);
						}
						else
						{
							details.Add(this.entryMaster.NameForDisplay);

							// In a team entry the member being registered must be identifiable;
							// when the member has no bib, their order is shown, and for one-card
							// allocation also their current card number or Hire.
							if (this.entryMaster.Competitors.Length > 1)
							{
								// The competitor's own bib only counts when the combined event
								// defines a competitor bib type.
								BibNumberAndColour competitorBibNumber = this.entryMaster.CombinedEvent.BibNumberTypeCompetitor == null ? BibNumberAndColour.NoBib : this.competitor.BibNumberAndColour;
								if (String.IsNullOrEmpty(competitorBibNumber.Number))
								{
									details.Add(Competitor.CompetitorRepresentationNoInformation(this.competitor.CompetitorOrder));

									if (this.entryMaster.CombinedEvent.CardAllocation.OneOnly)
									{
										string cardNumber = "Hire";
										foreach (EntryEvent ee in this.entryEventsAddTo)
										{
											// The break leaves only this inner loop, so a matching
											// card in a later event replaces one found in an
											// earlier event.
											foreach (SiCard siCard in ee.SiCards)
											{
												if (siCard.Competitor == this.competitor)
												{
													cardNumber = siCard.CardNumber.ToString();
													break;
												}
											}
										}
										details.Add(cardNumber);
									}
								}
							}
						}

						if (this.entryMaster.CombinedEvent.UseGenderDOB)
						{
							if (this.competitor.Gender != null)
								details.Add(CommonFunctions.FormatEnumName(this.competitor.Gender.Value.ToString()));

							if (this.competitor.DateOfBirth != null)
								details.Add(this.competitor.DateOfBirth.Value.ToShortString());
						}
					}

					if (this.entryMaster.CombinedEvent.CategoryType != null && !String.IsNullOrEmpty(this.entryMaster.Category))
						details.Add(this.entryMaster.Category);

					// For relays, club and country come from the first event's relay team instead
					// of the entry.
					if (this.entryMaster.CombinedEvent.IsRelay && this.entryEventsAddTo.Length > 0)
					{
						if (this.entryMaster.CombinedEvent.ClubType != null && !String.IsNullOrEmpty(this.entryEventsAddTo[0].RelayTeam.Club))
							details.Add(this.entryEventsAddTo[0].RelayTeam.Club);

						if (this.entryMaster.CombinedEvent.UseCountry && !String.IsNullOrEmpty(this.entryEventsAddTo[0].RelayTeam.Country))
							details.Add(this.entryEventsAddTo[0].RelayTeam.Country);
					}
					else
					{
						if (this.entryMaster.CombinedEvent.ClubType != null && !String.IsNullOrEmpty(this.entryMaster.Club))
							details.Add(this.entryMaster.Club);

						if (this.entryMaster.CombinedEvent.UseCountry && !String.IsNullOrEmpty(this.entryMaster.Country))
							details.Add(this.entryMaster.Country);
					}

					// Only entry events of the event this view runs for add course and class, so
					// other events of a combined entry add no course names.
					foreach (EntryEvent ee in this.entryEventsAddTo)
					{
						if (ee.Event == this.eventObj && ee.Class != null)
						{
							details.Add(ee.Class.Course.Name);

							if (ee.Class.ShouldPrintClassName)
								details.Add(ee.Class.Name);
						}
					}

					return String.Join("; ", details.ToArray());
				}
			}

			/// <summary>
			/// Feeds the status colour of the assignment label and of the history Entry cell.
			/// </summary>
			public Color? BibColour
			{
				get
				{
					if (this.eventObj.BibNumberApplies(false))
						return this.BibNumberForDisplay(false).Colour;
					return null;
				}
			}
		}
		/// <summary>
		/// The allocation waiting for punches. It stays null until a derived view calls
		/// SetAssignInProgress, and becomes null again when the view opens or when a reload finds
		/// the entry deleted or fully allocated.
		/// </summary>
		private CompetitorAssignTo assignInProgress;

		public RegistrationPunchAllocateViewBase(SiTiming application, View parentView, bool siacRadioTest, string closeViewPortOpenQuestion) : base(application, parentView, siacRadioTest, closeViewPortOpenQuestion)
		{
		}

		/// <summary>
		/// Creates the history list, the pending punch buffer, the connection label and the history
		/// grid, and registers ReloadData with the base's transaction reload hook.
		/// </summary>
		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			base.AddTransactionReloadData(ReloadData);

			this.punchesSaved = new List<SavedPunch>();
			this.pendingPunches = new List<PunchData>();

			this.connectionInfo = new DataLabel(this);
			this.connectionInfo.SetFont(Label.FontType.Title);

			this.history = new GaldaVio.WinBase.GridNoData(this, 1);
			this.history.SetHeightAbsolute(150);
		}

		/// <summary>
		/// Punches received for the current assignment but not yet allocated; cleared when an
		/// assignment is set and when AssignCards takes them.
		/// </summary>
		private List<PunchData> pendingPunches;
		/// <summary>
		/// Set once any punch since the port opened reports a weekday other than Sunday; a later
		/// Sunday punch then triggers the master station reset warning.
		/// </summary>
		private bool receivedAnyPunchNotSunday;
		private SpinBox limitNumberCards;
		private CheckBox shortCodeToBibNumber;
		private Label connectionInfo;
		private GaldaVio.WinBase.GridNoData history;
		private DataLabel assignInProgressLabel;
		private DataLabel assignInProgressRegistrationNotes;
		private LayoutPanel assignInProgressCardNumberLabelsRow;
		private List<DataLabel> assignInProgressCardNumberLabels;
		private DataLabel assignInProgressActionsLabel;
		private DataLabel assignInProgressCombinedEventsLabel;
		private DataLabel assignInProgressExtraLabel;

		/// <summary>
		/// The derived view must call this before SetAssignInProgress or CheckForData, which use
		/// these labels without null checks.
		/// </summary>
		protected void CreateAssignInProgressControls()
		{
			this.assignInProgressLabel = new DataLabel(this);
			this.assignInProgressLabel.SetFont(Label.FontType.Title, Color.Black);
			this.assignInProgressRegistrationNotes = new DataLabel(this);
			this.assignInProgressRegistrationNotes.SetFont(Label.FontType.Title, SiTimingConstants.RegistrationNotesColour);
			this.assignInProgressCardNumberLabelsRow = new LayoutPanel(this, true);
			this.assignInProgressCardNumberLabels = new List<DataLabel>();
			this.assignInProgressActionsLabel = new DataLabel(this);
			this.assignInProgressActionsLabel.SetFont(Label.FontType.Title, Color.Red);
			this.assignInProgressCombinedEventsLabel = new DataLabel(this);
			this.assignInProgressCombinedEventsLabel.SetFont(Label.FontType.Title, Color.Green);
			this.assignInProgressExtraLabel = new DataLabel(this);
			this.assignInProgressExtraLabel.SetFont(Label.FontType.Title, Color.Red);
		}

		/// <summary>
		/// Sealed so the control order stays fixed: base controls, derived top controls, the card
		/// limit spin box, derived checkboxes, then the short-code checkbox. The limit gets a
		/// condition that is false for one-only allocation, where exactly one card is needed and
		/// the limit is not used.
		/// </summary>
		protected sealed override SerialPortConnectionControl[] CreateExtraConnectControls()
		{
			List<SerialPortConnectionControl> extraControls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());

			extraControls.AddRange(this.CreateExtraTopConnectionControls());

			this.limitNumberCards = new SpinBox(this);
			this.limitNumberCards.SetRange(1, 1, 20, 1);
			this.limitNumberCards.ChangeDelegate = new SpinBox.SpinBoxChangeDelegate(ChangeLimitNumberCards);
			extraControls.Add(new SerialPortConnectionControl(limitNumberCards, SerialPortConnectionControlEnabledType.DisableOnConnect,
				delegate()
				{
					return !DataTableCacheGet.Event.CombinedEvent.CardAllocation.OneOnly;
				}
			));

			extraControls.AddRange(CreateExtraCheckboxes());

			this.shortCodeToBibNumber = new CheckBox(this);
			extraControls.Add(new SerialPortConnectionControl(this.shortCodeToBibNumber, SerialPortConnectionControlEnabledType.DisableOnConnect,
				CanDoShortCodeToBibNumber
			));

			return extraControls.ToArray();
		}

		/// <summary>
		/// Valid only after CreateExtraConnectControls has built the spin box. When allocation is
		/// not one-only, CompetitorsAvailableToAddTo uses it as the number of cards needed per
		/// holder.
		/// </summary>
		protected int LimitNumberCards
		{
			get { return this.limitNumberCards.Value; }
		}

		/// <summary>
		/// Whether short-code bibs are possible depends on the limit being 1, so visibility is
		/// recomputed on every change.
		/// </summary>
		protected virtual void ChangeLimitNumberCards()
		{
			this.shortCodeToBibNumber.Visible = CanDoShortCodeToBibNumber();
		}

		/// <summary>
		/// Picks the bib type that a card's short code can fill, or returns null. Each configured
		/// bib type (entry, competitor, entry event) is a candidate. A result is returned only when
		/// exactly one type is configured and the allocation ties a single card to a single bib
		/// holder. Example: an entry bib type alone with one card per entry returns that config;
		/// entry and competitor types both set returns null.
		/// </summary>
		private BibNumberTypeConfig ShortCodeToBibNumberConfigToUse
		{
			get
			{
				Event eventObj = this.DataTableCacheGet.Event;

				List<BibNumberTypeConfig> configs = new List<BibNumberTypeConfig>();

				bool must = false;

				if (eventObj.CombinedEvent.BibNumberTypeEntry != null)
				{
					configs.Add(eventObj.CombinedEvent.BibNumberTypeEntry);
					// An entry or entry-event bib fits only when the entry gets one card, and
					// either the cards belong to the entry or the entry has one competitor.
					if (eventObj.CombinedEvent.CardAllocation.OneOnly || this.limitNumberCards.Value == 1)
					{
						if (eventObj.CombinedEvent.CardAllocation.PerEntry || eventObj.CombinedEvent.MaxNumberCompetitors == 1)
							must = true;
					}
				}

				if (eventObj.CombinedEvent.BibNumberTypeCompetitor != null)
				{
					configs.Add(eventObj.CombinedEvent.BibNumberTypeCompetitor);
					if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor && eventObj.CombinedEvent.CardAllocation.OneOnly)
						must = true;
				}

				if (eventObj.BibNumberTypeEntryEvent != null)
				{
					configs.Add(eventObj.BibNumberTypeEntryEvent);
					if (eventObj.CombinedEvent.CardAllocation.OneOnly || this.limitNumberCards.Value == 1)
					{
						if (eventObj.CombinedEvent.CardAllocation.PerEntry || eventObj.CombinedEvent.MaxNumberCompetitors == 1)
							must = true;
					}
				}

				// With more than one bib type configured, null is returned even when must is set.
				if (configs.Count == 1)
				{
					if (must)
						return configs[0];
				}

				return null;
			}
		}

		private bool CanDoShortCodeToBibNumber()
		{
			return this.ShortCodeToBibNumberConfigToUse != null;
		}

		protected override bool AcknowledgeImmediate
		{
			get { return false; }
		}

		/// <summary>
		/// Shows the newest saved allocations first, at most NumberHistoryToDisplay of them.
		/// Columns are one per card of the widest shown row (at least one) plus Entry and
		/// Registration Notes; the grid is only redimensioned and retitled when that count changes.
		/// Example: rows with 1 and 3 cards give 5 columns, and the 1-card row is padded with two
		/// empty cells.
		/// </summary>
		private void RefreshHistory()
		{
			List<SavedPunch> historyToDisplay = new List<SavedPunch>();
			int maxSiCards = 1;
			for (int i = 0; i < RegistrationPunchAllocateViewBase.NumberHistoryToDisplay; i += 1)
			{
				int index = this.punchesSaved.Count - 1 - i;
				if (index >= 0)
				{
					historyToDisplay.Add(this.punchesSaved[index]);
					maxSiCards = Math.Max(maxSiCards, punchesSaved[index].SiCards.Length);
				}
			}

			if (history.getColumnCount() !=  maxSiCards + 2)
			{
				history.Redimension(maxSiCards + 2);
				string[] headers = new string[history.getColumnCount()];
				int[] colwidth = new int[history.getColumnCount()];
				for (int i = 0; i < maxSiCards; i += 1)
				{
					headers[i] = "SI-Card";
					colwidth[i] = 120;
				}
				headers[maxSiCards] = "Entry";
				colwidth[maxSiCards] = 500;
				headers[maxSiCards + 1] = "Registration Notes";
				colwidth[maxSiCards + 1] = 250;
				history.SetTitles(headers);

				history.setColumnWidths(colwidth);
			}

			{
				List<GaldaVio.WinBase.GridNoData.GridNoDataRow> rows = new List<GaldaVio.WinBase.GridNoData.GridNoDataRow>();
				foreach (SavedPunch sp in historyToDisplay)
				{
					List<GridCell> cells = new List<GridCell>();
					cells.AddRange(sp.SiCards);
					for (int i = sp.SiCards.Length; i < maxSiCards; i += 1)
						cells.Add(GridCell.Empty);
					cells.Add(sp.Entry);
					cells.Add(sp.RegistrationNotes);
					rows.Add(new GaldaVio.WinBase.GridNoData.GridNoDataRow(cells.ToArray()));
				}
				history.SetData(rows.ToArray());
			}
		}

		/// <summary>
		/// Decides which members of an entry are offered when assignments are built per competitor.
		/// </summary>
		protected abstract bool CompetitorMeetsSearchCriteria(Competitor competitor);
		/// <summary>
		/// Called after each successful allocation.
		/// </summary>
		protected abstract void NextAssign();

		/// <summary>
		/// Works out what can still be registered for an entry. Cards already allocated in the
		/// first future entry event are the reference, and every other future entry event must hold
		/// the same cards for the same holder. Per-entry allocation yields one entry-level
		/// assignment needing the limit. Entry-level allocation without a specific competitor needs
		/// the limit times the number of competitors. Specific-competitor allocation yields one
		/// assignment per competitor that passes the search criteria.
		/// </summary>
		protected CompetitorAssignToResults CompetitorsAvailableToAddTo(Entry entryMaster)
		{
			List<CompetitorAssignTo> competitors = new List<CompetitorAssignTo>();

			bool futureEventsBlocking = false;

			List<EntryEvent> futureEntryEvents = new List<EntryEvent>();

			foreach (Event futureEvent in entryMaster.CombinedEvent.FutureEvents(DataTableCacheGet.Event, true))
			{
				futureEntryEvents.AddRange(EntryEvent.GetForEntryMaster(entryMaster, futureEvent));
			}

			if (futureEntryEvents.Count > 0)
			{
				SiCard[] existingAllocations = futureEntryEvents[0].SiCards;

				// One-only allocation needs exactly one card; otherwise the spin box limit applies
				// per holder.
				int numberNeeded = 1;
				if (!entryMaster.CombinedEvent.CardAllocation.OneOnly)
					numberNeeded = this.LimitNumberCards;

				if (entryMaster.CombinedEvent.CardAllocation.PerEntry)
				{
					foreach (EntryEvent ee in futureEntryEvents)
					{
						if (!this.CardAllocationMatches(existingAllocations, ee, null))
							futureEventsBlocking = true;
					}
					if (!futureEventsBlocking)
						competitors.Add(new CompetitorAssignTo(this.DataTableCacheGet.Event, entryMaster, null, futureEntryEvents.ToArray(), CreateCardNumbersNeeded(numberNeeded, existingAllocations)));
				}
				else if (!entryMaster.CombinedEvent.CardAllocation.SpecificCompetitor)
				{
					foreach (EntryEvent ee in futureEntryEvents)
					{
						if (!this.CardAllocationMatches(existingAllocations, ee, null))
							futureEventsBlocking = true;
					}
					if (!futureEventsBlocking)
						competitors.Add(new CompetitorAssignTo(this.DataTableCacheGet.Event, entryMaster, null, futureEntryEvents.ToArray(), CreateCardNumbersNeeded(numberNeeded * entryMaster.Competitors.Length, existingAllocations)));
				}
				else if (!entryMaster.CombinedEvent.CardAllocation.OneOnly)
				{
					// Several cards per competitor: a competitor with any mismatching event is
					// dropped, and futureEventsBlocking records that.
					foreach (Competitor competitor in entryMaster.Competitors)
					{
						if (this.CompetitorMeetsSearchCriteria(competitor))
						{
							bool extraBlocking = false;
							foreach (EntryEvent ee in futureEntryEvents)
							{
								if (!this.CardAllocationMatches(existingAllocations, ee, competitor))
								{
									futureEventsBlocking = true;
									extraBlocking = true;
								}
							}
							if (!extraBlocking)
								competitors.Add(new CompetitorAssignTo(this.DataTableCacheGet.Event, entryMaster, competitor, futureEntryEvents.ToArray(), CreateCardNumbersNeeded(numberNeeded, existingAllocations, competitor)));
						}
					}
				}
				else
				{
					// One card per competitor: each mismatching event is listed in the extra
					// message with the competitor's card there, or Hire, and drops the competitor
					// only when BlockOnFutureEvents is set. A competitor is offered only if at
					// least one event matches.
					foreach (Competitor competitor in entryMaster.Competitors)
					{
						if (this.CompetitorMeetsSearchCriteria(competitor))
						{
							bool exclude = false;
							List<Event> combinedEvents = new List<Event>();
							List<string> excludeReasonsNotToBeRegistered = new List<string>();
							foreach (EntryEvent ee in futureEntryEvents)
							{
								if (this.CardAllocationMatches(existingAllocations, ee, competitor))
								{
									combinedEvents.Add(ee.Event);
								}
								else
								{
									string cardNumberFound = null;
									foreach (SiCard siCard in ee.SiCards)
									{
										if (siCard.Competitor == competitor)
											cardNumberFound = siCard.CardNumber.ToString();
									}
									if (String.IsNullOrEmpty(cardNumberFound))
										cardNumberFound = "Hire";

									excludeReasonsNotToBeRegistered.Add(ee.EntryEventKey.Title + " [" + cardNumberFound + "]");

									if (this.BlockOnFutureEvents)
									{
										exclude = true;
										futureEventsBlocking = true;
									}
								}
							}
							if (combinedEvents.Count > 0 && !exclude)
							{
								string extraMessage = null;
								if (excludeReasonsNotToBeRegistered.Count > 0)
									extraMessage = "Events NOT to be registered: " + String.Join("; ", excludeReasonsNotToBeRegistered.ToArray());

								competitors.Add(new CompetitorAssignTo(this.DataTableCacheGet.Event, entryMaster, competitor, futureEntryEvents.ToArray(), CreateCardNumbersNeeded(numberNeeded, existingAllocations, competitor), extraMessage));
							}
						}
					}
				}
			}

			return new CompetitorAssignToResults(competitors.ToArray(), futureEventsBlocking);
		}

		/// <summary>
		/// Returns the cards already held by the given holder (null means entry-level cards),
		/// padded with null hire slots up to numberNeeded; it never shortens the list. Example: the
		/// holder has 1234 and numberNeeded is 3, giving [1234, null, null].
		/// </summary>
		private int?[] CreateCardNumbersNeeded(int numberNeeded, SiCard[] existingAllocations, Competitor competitor = null)
		{
			List<int?> cardNumberIDs = new List<int?>();

			foreach (SiCard siCard in existingAllocations)
			{
				if (siCard.Competitor == competitor)
					cardNumberIDs.Add(siCard.CardNumber);
			}

			int?[] cardNumbersNeeded = cardNumberIDs.ToArray();
			if (cardNumbersNeeded.Length < numberNeeded)
				Array.Resize<int?>(ref cardNumbersNeeded, numberNeeded);

			return cardNumbersNeeded;
		}

		/// <summary>
		/// True when entryEvent holds exactly the same card numbers for the holder as siCards.
		/// Every card of the holder in entryEvent must appear in the reference list, and the counts
		/// must agree. Example: reference [A, B] against an event holding only A gives found 1, not
		/// 2, so false. With OnlyWantUnassignedCompetitors, any reference card makes the result
		/// false.
		/// </summary>
		private bool CardAllocationMatches(SiCard[] siCards, EntryEvent entryEvent, Competitor competitor = null)
		{
			List<int> siCardNumbers = new List<int>();
			foreach (SiCard siCard in siCards)
			{
				if (siCard.Competitor == competitor)
					siCardNumbers.Add(siCard.CardNumber);
			}

			if (this.OnlyWantUnassignedCompetitors && siCardNumbers.Count > 0)
				return false;

			int found = 0;
			foreach (SiCard siCard in entryEvent.SiCards)
			{
				if (siCard.Competitor == competitor)
				{
					if (!siCardNumbers.Contains(siCard.CardNumber))
						return false;
					found += 1;
				}
			}
			return found == siCardNumbers.Count;
		}

		/// <summary>
		/// Each opening relabels the controls for the current event's allocation mode and discards
		/// the history, assignment and pending punches from earlier use.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			this.limitNumberCards.Text = "Limit of SI-Cards per " + (this.DataTableCacheGet.Event.CombinedEvent.CardAllocation.PerEntry ? "Entry" : "Competitor");
			BibNumberTypeConfig shortCodeToBibConfig = this.ShortCodeToBibNumberConfigToUse;
			if (shortCodeToBibConfig != null)
				this.shortCodeToBibNumber.Text = "Allocate " + shortCodeToBibConfig.Label + " from SI-Card short code?";

			this.punchesSaved.Clear();
			this.assignInProgress = null;
			this.pendingPunches.Clear();
			this.RefreshHistory();
		}

		/// <summary>
		/// Builds the one-line connection summary from the base info, the card limit (except for
		/// one-only), the derived legends and the short-code bib option. The Sunday flag restarts
		/// with each port opening.
		/// </summary>
		protected override void PortOpened(ConfigBase[] masterConfigs)
		{
			base.PortOpened(masterConfigs);

			this.receivedAnyPunchNotSunday = false;

			List<string> connectionInfo = new List<string>();
			connectionInfo.AddRange(this.ConnectionInfo);
			if (!this.DataTableCacheGet.Event.CombinedEvent.CardAllocation.OneOnly)
				connectionInfo.Add("Limit to " + this.limitNumberCards.Value.ToString() + " SI-Card(s)");

			connectionInfo.AddRange(this.ExtraConnectionLegends);

			if (this.shortCodeToBibNumber.Value)
			{
				BibNumberTypeConfig shortCodeToBibConfig = this.ShortCodeToBibNumberConfigToUse;
				if (shortCodeToBibConfig != null)
					connectionInfo.Add("Assign " + shortCodeToBibConfig.Label);
			}

			this.connectionInfo.Text = String.Join("; ", connectionInfo.ToArray());
		}

		/// <summary>
		/// Updates the prompt under the assignment. When batching, it also shows punches so far
		/// against cards needed, followed by their numbers, e.g. "1/2 1234".
		/// </summary>
		protected override void CheckForData()
		{
			base.CheckForData();

			if (this.assignInProgress == null)
			{
				this.assignInProgressActionsLabel.Clear();
				this.assignInProgressActionsLabel.Visible = false;
				return;
			}

			string labeltext = "Punch to register SI-Card.";
			if (this.AllocateAllCardsPossibleAtOnce)
			{
				labeltext += " " + this.pendingPunches.Count.ToString() + "/" + this.assignInProgress.CardNumbersNeeded.Length.ToString();
				labeltext += " " + CommonFunctions.GenericJoin<PunchData>("/", this.pendingPunches.ToArray(),
					delegate(PunchData punch)
					{
						return punch.CardNumber.ToString();
					}
				);
			}
			this.assignInProgressActionsLabel.Text = labeltext;
			this.assignInProgressActionsLabel.Visible = true;
		}

		/// <summary>
		/// Rejects a punch when no assignment is set or its card is already pending; both checks
		/// run, so both errors can appear together.
		/// </summary>
		protected override bool CanProcessPunch(PunchData punch)
		{
			bool can = base.CanProcessPunch(punch);

			if (this.assignInProgress == null)
			{
				this.Application.ShowError("You must search for an entry before dipping the SI-Card!");
				can = false;
			}

			foreach (PunchData pndPunch in this.pendingPunches)
			{
				if (punch.CardNumber == pndPunch.CardNumber)
				{
					this.Application.ShowError("SI-Card " + punch.CardNumber + " is already being processed.");
					can = false;
					break;
				}
			}

			return can;
		}

		/// <summary>
		/// Without batching, each punch is allocated at once. With batching, allocation waits until
		/// the pending count reaches the number of card slots; with two slots, the second punch
		/// triggers it.
		/// </summary>
		protected override void ProcessPunch(PunchData punch)
		{
			this.pendingPunches.Add(punch);

			if (!this.AllocateAllCardsPossibleAtOnce || this.pendingPunches.Count >= this.assignInProgress.CardNumbersNeeded.Length)
				AssignCards();
		}

		/// <summary>
		/// Replaces the current assignment and discards punches meant for the previous one. All
		/// labels are hidden first and then filled for the new assignment. Card labels are created
		/// on demand and reused, so labels beyond the needed count stay hidden. Passing null only
		/// clears.
		/// </summary>
		protected void SetAssignInProgress(CompetitorAssignTo compAssignTo)
		{
			this.assignInProgress = compAssignTo;

			this.pendingPunches.Clear();
			this.ClearPendingSiacRadioTestPunches();

			this.assignInProgressLabel.Clear();
			this.assignInProgressLabel.Visible = false;

			this.assignInProgressRegistrationNotes.Clear();
			this.assignInProgressRegistrationNotes.Visible = false;

			foreach (DataLabel cardNumberLabel in this.assignInProgressCardNumberLabels)
			{
				cardNumberLabel.Clear();
				cardNumberLabel.Visible = false;
			}

			this.assignInProgressCombinedEventsLabel.Clear();
			this.assignInProgressCombinedEventsLabel.Visible = false;

			this.assignInProgressExtraLabel.Clear();
			this.assignInProgressExtraLabel.Visible = false;

			if (compAssignTo != null)
			{
				this.assignInProgressLabel.Text = compAssignTo.EntryDetailsForDisplay;
				this.assignInProgressLabel.StatusColour = compAssignTo.BibColour;
				this.assignInProgressLabel.Visible = true;

				this.assignInProgressRegistrationNotes.Text = compAssignTo.EntryMaster.RegistrationNotes;
				this.assignInProgressRegistrationNotes.Visible = true;

				for (int i = 0; i < compAssignTo.CardNumbersNeeded.Length; i += 1)
				{
					if (i == this.assignInProgressCardNumberLabels.Count)
					{
						DataLabel label = new DataLabel(this.assignInProgressCardNumberLabelsRow);
						label.SetFont(GaldaVio.WinBase.Label.FontType.Title);
						this.assignInProgressCardNumberLabels.Add(label);
					}

					if (compAssignTo.CardNumbersNeeded[i] == null)
					{
						this.assignInProgressCardNumberLabels[i].SetText("Hire", Color.Green);
					}
					else
					{
						this.assignInProgressCardNumberLabels[i].SetText(compAssignTo.CardNumbersNeeded[i].Value.ToString(), this.OfferReplaceCards ? Color.Blue : Color.Black);
					}
					this.assignInProgressCardNumberLabels[i].Visible = true;
				}

				if (!this.DataTableCacheGet.Event.IsSingleEventAndSingleCoursePerEntry)
				{
					this.assignInProgressCombinedEventsLabel.Text = "Events to be registered: " + CommonFunctions.GenericJoin<EntryEvent>("; ", compAssignTo.EntryEventsAddTo,
						delegate(EntryEvent entryEvent)
						{
							return entryEvent.EntryEventKey.Title;
						}
					);
					this.assignInProgressCombinedEventsLabel.Visible = true;
				}

				if (!String.IsNullOrEmpty(compAssignTo.ExtraMessage))
				{
					this.assignInProgressExtraLabel.Text = compAssignTo.ExtraMessage;
					this.assignInProgressExtraLabel.Visible = true;
				}
			}
		}

		/// <summary>
		/// Rebuilds the assignment from freshly loaded data by entry ID and keeps the candidate
		/// with the same competitor. When the entry is gone or no candidate remains, it clears the
		/// assignment and returns a message. With no assignment it changes nothing and returns
		/// null.
		/// </summary>
		private string ReloadCompetitorAssignTo()
		{
			CompetitorAssignTo compAssignTo = null;
			string errMsg = null;

			if (this.assignInProgress != null)
			{
				Entry entryMaster = Entry.GetById(this.DataTableCacheGet.Event.CombinedEvent, this.assignInProgress.EntryMaster.ID);
				if (entryMaster == null)
				{
					errMsg = "This entry has been deleted!";
				}
				else
				{
					foreach (CompetitorAssignTo ct in CompetitorsAvailableToAddTo(entryMaster).CompetitorAssignTo)
					{
						if (ct.Competitor == this.assignInProgress.Competitor)
							compAssignTo = ct;
					}
					if (compAssignTo == null)
					{
						errMsg = "This entry now has all SI-Cards assigned.";
					}
				}
			}

			this.assignInProgress = compAssignTo;

			return errMsg;
		}

		/// <summary>
		/// Turns a reload message into an exception for the base transaction reload hook.
		/// </summary>
		private void ReloadData()
		{
			string errMsg = this.ReloadCompetitorAssignTo();
			if (!String.IsNullOrEmpty(errMsg))
				throw new InvalidOperationException(errMsg);
		}

		/// <summary>
		/// Allocates the pending punches to the current assignment. The pending list is emptied
		/// first, so if any check below fails, the cards must be punched again.
		/// </summary>
		private void AssignCards()
		{
			this.Application.ClearMessages();

			DataTableCacheRefresh();

			PunchData[] punchesToProcess = this.pendingPunches.ToArray();
			this.pendingPunches.Clear();

			this.ClearPendingSiacRadioTestPunches();

			// Short-code labels are looked up up front, for the history grid and for the
			// short-code bib.
			CardArchive[] cardArchive = new CardArchive[punchesToProcess.Length];
			int?[] cardLabels = new int?[punchesToProcess.Length];
			for (int i = 0; i < punchesToProcess.Length; i += 1)
			{
				cardArchive[i] = CardArchive.FindByCardNumber(this.Application.Database, punchesToProcess[i].CardNumber);
				cardLabels[i] = cardArchive[i] == null ? null : cardArchive[i].CardLabel;
			}

			// Warns of a possible master station reset in two cases: a Sunday punch follows any
			// non-Sunday punch since the port opened, or a punch date equals DateTime.MinValue.
			// This only warns; allocation continues.
			bool sundayDeadEntryProblem = false;
			foreach (PunchData punch in punchesToProcess)
			{
				if (punch.PunchDateTime != null)
				{
                    if (punch.PunchDateTime.Day.HasValue)
                    {
                        if (punch.PunchDateTime.Day != DayOfWeek.Sunday)
						{
							this.receivedAnyPunchNotSunday = true;
						}
						else if (this.receivedAnyPunchNotSunday)
						{
							sundayDeadEntryProblem = true;
						}
                    }
                    else if (punch.PunchDateTime.Date != null)
                    {
                        if (punch.PunchDateTime.Date.Value.ToDateTime() == DateTime.MinValue)
						{
							sundayDeadEntryProblem = true;
						}
					}
				}
			}
			if (sundayDeadEntryProblem)
			{
				this.Application.ShowError("Possible master station reset?! To resolve re-start " + this.GetName() + ".");
			}

			List<int> siCardNumbersNeeded = new List<int>();

			// Splits the slots into known card numbers and a count of null hire slots. Example:
			// [1234, null] gives needed {1234} and one hire slot.
			int numberUnlimited = 0;
			foreach (int? cardID in this.assignInProgress.CardNumbersNeeded)
			{
				if (cardID == null)
					numberUnlimited += 1;
				else
					siCardNumbersNeeded.Add(cardID.Value);
			}

			List<string> errorMessages = new List<string>();

			bool isReplaceSiCard = false;
			List<MultipleQuestion> questions = new List<MultipleQuestion>();

			for (int i = 0; i < punchesToProcess.Length; i += 1)
			{
				CardType? cardType = CardNumber.CardType(punchesToProcess[i].CardNumber);
				if (cardType == null || !this.DataTableCacheGet.Event.CardTypesAllowed.HasFlag(cardType.Value))
				{
					errorMessages.Add(punchesToProcess[i].CardNumber + " is not an allowed type for this event.");
				}

				// A card that is not one of the known ones takes a free hire slot. With no slot
				// left it is an error, or a replace question when OfferReplaceCards is set.
				// Example: with slots [1234, null] and punches 1234 and 5678, 5678 takes the hire
				// slot.
				if (!siCardNumbersNeeded.Contains(punchesToProcess[i].CardNumber))
				{
					if (numberUnlimited > 0)
					{
						numberUnlimited -= 1;
					}
					else if (!this.OfferReplaceCards)
					{
						StringBuilder sb = new StringBuilder();
						sb.Append("SI-Card punched " + punchesToProcess[i].CardNumber);
						sb.Append(" is not");
						if (siCardNumbersNeeded.Count > 1)
							sb.Append(" one of");
						sb.Append(" the SI-Card");
						if (siCardNumbersNeeded.Count > 1)
							sb.Append("s");
						sb.Append(" assigned to this entry.");
						errorMessages.Add(sb.ToString());
					}
					else
					{
						isReplaceSiCard = true;
						questions.Add(new MultipleQuestion("Replace SI-Card?", true, null, null));
					}
				}

				// Each target event also checks the card's other uses; uses that could be
				// reassigned count as errors unless ReassignExistingCardUses is set.
				foreach (EntryEvent entryEvent in this.assignInProgress.EntryEventsAddTo)
				{
					SiCardUsesHelper siCardUsesHelper = new SiCardUsesHelper(entryEvent, punchesToProcess[i].CardNumber, true, false);
					if (!String.IsNullOrEmpty(siCardUsesHelper.Error))
					{
						errorMessages.Add(siCardUsesHelper.Error);
					}
					else if (siCardUsesHelper.GotSiCardCouldBeReassigned && !this.ReassignExistingCardUses)
					{
						errorMessages.Add(siCardUsesHelper.DontReassignError);
					}
				}
			}

			// All collected errors are shown together and nothing is written.
			if (errorMessages.Count > 0)
			{
				this.Application.ShowError(String.Join("\r\n", errorMessages.ToArray()));
				return;
			}

			// The cache was refreshed above, so the assignment is rebuilt against current data
			// before writing; a deleted or fully allocated entry stops here.
			string errMsg = this.ReloadCompetitorAssignTo();
			if (!String.IsNullOrEmpty(errMsg))
			{
				this.Application.ShowError(errMsg);
				return;
			}

			// Only the first punch's short code is used for the bib.
			BibNumberAndColour? bibNumberToAssign = null;
			if (this.shortCodeToBibNumber.Value)
			{
				if (cardArchive[0] != null)
				{
					if (cardArchive[0].CardLabel != null)
						bibNumberToAssign = new BibNumberAndColour(cardArchive[0].CardLabel.Value.ToString(), null);
				}
			}

			// The allocation runs in the callback given to MultipleQuestions, inside a
			// transaction; its success callback records the history row and calls NextAssign.
			this.Application.MultipleQuestions(questions.ToArray(),
				delegate()
				{
					SavedPunch savedPunch = null;

					RunTransactionShowError(
						delegate(DataTransaction transaction)
						{
							savedPunch = AllocateCard(transaction, bibNumberToAssign, isReplaceSiCard, punchesToProcess, cardLabels);
						},
						delegate()
						{
							this.punchesSaved.Add(savedPunch);
							this.RefreshHistory();

							NextAssign();
						}
					);
				}
			);
		}

        /// <summary>
        /// Writes the allocation within the given transaction. First, the short-code bib goes to
        /// the entry, competitor and entry events where those bib types exist. With replace, the
        /// holder's existing cards in each event are then deleted. Finally, each punched card is
        /// attached to each event unless that event already has it. Returns the history row.
        /// </summary>
        private SavedPunch AllocateCard(DataTransaction transaction, BibNumberAndColour? bibNumberToAssign, bool isReplaceSiCard, PunchData[] punchesToProcess, int?[] cardLabels)
		{
			if (bibNumberToAssign != null)
			{
				if (this.DataTableCacheGet.Event.CombinedEvent.BibNumberTypeEntry != null)
				{
					this.assignInProgress.EntryMaster.BibNumberAndColour = bibNumberToAssign.Value;
					this.assignInProgress.EntryMaster.Save(transaction);
				}

				if (this.DataTableCacheGet.Event.CombinedEvent.BibNumberTypeCompetitor != null && this.assignInProgress.Competitor != null)
				{
					this.assignInProgress.Competitor.BibNumberAndColour = bibNumberToAssign.Value;
					this.assignInProgress.Competitor.Save(transaction);
				}
			}

			foreach (EntryEvent entryEvent in this.assignInProgress.EntryEventsAddTo)
			{
				if (bibNumberToAssign != null && entryEvent.Event.BibNumberTypeEntryEvent != null)
				{
					entryEvent.BibNumberAndColour = bibNumberToAssign.Value;
					entryEvent.Save(transaction);
				}

				if (isReplaceSiCard)
				{
					foreach (SiCard siCard in entryEvent.SiCards)
					{
						if (siCard.Competitor == this.assignInProgress.Competitor)
						{
							siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
						}
					}
				}

				foreach (PunchData punch in punchesToProcess)
				{
					SiCard foundSiCard = null;
					foreach (SiCard siCard in entryEvent.SiCards)
					{
						if (siCard.CardNumber == punch.CardNumber)
						{
							foundSiCard = siCard;
							break;
						}
					}
					if (foundSiCard == null)
					{
						// When allowed, the card's other uses are reassigned before the new card
						// is created, matching the check made in AssignCards.
						if (this.ReassignExistingCardUses)
							new SiCardUsesHelper(entryEvent, punch.CardNumber, false, false).ReassignSiCards(transaction);

						foundSiCard = new SiCard(entryEvent, punch.CardNumber);
						foundSiCard.Competitor = this.assignInProgress.Competitor;
						foundSiCard.Save(transaction);

						foundSiCard.FindDownloads(transaction);
					}

                    // Safety data is written only for entry events of the current event whose
                    // EntryOrder is 1.
                    if (this.WriteSafetyData && entryEvent.Event == this.DataTableCacheGet.Event && entryEvent.EntryOrder == 1)
					{
						NonDownloadPunch nonDownloadPunch = new NonDownloadPunch(this.DataTableCacheGet.Event, punch);

						nonDownloadPunch.Save(transaction);
						SiCardNonDownloadPunch siCardNotDownloadPunch = new SiCardNonDownloadPunch(foundSiCard, nonDownloadPunch);
						siCardNotDownloadPunch.Save(transaction);
					}
				}
			}

			// Each card cell shows the number with its short code and, when known, the battery
			// status, coloured by that status.
			GridCell[] siCardCells = new GridCell[punchesToProcess.Length];
			for (int i = 0; i < punchesToProcess.Length; i += 1)
			{
				string cardNumberText = CardArchive.FormatCardNumberWithShortCode(punchesToProcess[i].CardNumber, cardLabels[i]);

				CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(punchesToProcess[i]);
				if (batteryStatus != null)
					cardNumberText += " (" + CommonFunctions.FormatEnumName(batteryStatus.ToString()) + ")";
				siCardCells[i] = new GridCell(cardNumberText, CardBatteryLevel.BatteryStatusColour(batteryStatus));
			}

			return new SavedPunch(
				new GridCell(this.assignInProgress.EntryDetailsForDisplay, Color.Black, null, null, this.assignInProgress.BibColour),
				new GridCell(this.assignInProgress.EntryMaster.RegistrationNotes, SiTimingConstants.RegistrationNotesColour),
				siCardCells
			);
		}

		protected bool AssignIsInProgress
		{
			get
			{
				return this.assignInProgress != null;
			}
		}

		/// <summary>
		/// One history row: entry details, registration notes and one cell per punched card.
		/// </summary>
		private class SavedPunch
		{
			private GridCell entry;
			private GridCell registrationNotes;
			private GridCell[] siCards;

			public SavedPunch(GridCell entry, GridCell registrationNotes, GridCell[] siCards)
			{
				this.entry = entry;
				this.registrationNotes = registrationNotes;
				this.siCards = siCards;
			}

			public GridCell Entry
			{
				get { return this.entry; }
			}

			public GridCell RegistrationNotes
			{
				get { return this.registrationNotes; }
			}

			public GridCell[] SiCards
			{
				get { return this.siCards; }
			}
		}
	}
}
