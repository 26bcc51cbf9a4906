/*
 * Runs an interactive screen that allocates SI-Cards to entries, picked by typing a bib number or
 * a name. Once the ports open, Search looks for entries on the current event, trying bib numbers
 * first and names second. SearchResults then turns the matches into competitor rows, with those
 * still needing a card listed first. Picking a row calls SetAssignInProgress and locks the search
 * input until NextAssign resets it. If nothing is found and the option is ticked, a nested
 * create-entry view opens; when this view starts again, the creatingEntry flag sends the new
 * entries back through SearchResults. Each option checkbox is gated by a Can... predicate built
 * from the event's card allocation settings, and the overriding properties combine that predicate
 * with the tick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public abstract class PunchRegistrationViewBase : RegistrationPunchAllocateViewBase, ISearchView
	{
		/// <summary>
		/// Shows the entry's registration notes for acknowledgement when a competitor is selected,
		/// if that option is ticked.
		/// </summary>
		private MessageAcknowledgeView messageAcknowledgeView;
		private PunchRegistrationCreateEntryView createEntryView;
		/// <summary>
		/// Set just before the create-entry view opens. OpenViewStartAction reads it and clears it,
		/// so created entries are shown only once.
		/// </summary>
		private bool creatingEntry;
		/// <summary>
		/// Rebuilt in OpenViewShowData for the current combined event. Used as the name tie-break
		/// when competitor names are not available.
		/// </summary>
		private Entry.EntrySorter entryNameSorter;

		private TextBoxText userInput;
		private Button search;
		private LayoutPanel resultPanel;
		/// <summary>
		/// Rows are created on demand and then reused. Between searches they are only hidden, never
		/// removed.
		/// </summary>
		private List<CustomControl<ResultRow>> resultRows;
		private Button cancel;
		private CheckBox offerCreateEntry;
		private CheckBox offerReplaceCards;
		private CheckBox reassignExistingCardUses;
		private CheckBox blockOnFutureEvents;
		private CheckBox allocateAllCardsPossibleAtOnce;
		private CheckBox registrationNotesInteractivePrompt;

		public PunchRegistrationViewBase(SiTiming application, View parentView, bool siacRadioTest)
			: base(application, parentView, siacRadioTest, "Stop punch registration?")
		{
			this.messageAcknowledgeView = new MessageAcknowledgeView(application, this);
			this.createEntryView = new PunchRegistrationCreateEntryView(application, this);
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.userInput = new TextBoxText(this);
			this.userInput.Length = Math.Max(50, 10);

			this.search = new Button(this);
			this.search.SetAction(WinAction.Search);

			this.CreateAssignInProgressControls();

			this.resultPanel = new LayoutPanel(this, false);
			this.resultRows = new List<CustomControl<ResultRow>>();

			this.cancel = new Button(this);
			this.cancel.Text = "Cancel";
			// Cancel asks for confirmation before abandoning the assignment in progress.
			this.cancel.ClickDelegate = Cancel;
		}
		
		protected override SerialPortConnectionControl[] CreateExtraTopConnectionControls()
		{
			return new SerialPortConnectionControl[0];
		}

		/// <summary>
		/// Each option is paired with the Can... predicate that says whether it applies to the
		/// current event. The registration notes option has no predicate because it does not depend
		/// on event settings.
		/// </summary>
		protected override SerialPortConnectionControl[] CreateExtraCheckboxes()
		{
			List<SerialPortConnectionControl> list = new List<SerialPortConnectionControl>();

			this.offerCreateEntry = new CheckBox(this);
			this.offerCreateEntry.Text = "Offer to create entry if not found?";
			list.Add(new SerialPortConnectionControl(this.offerCreateEntry, SerialPortConnectionControlEnabledType.DisableOnConnect, CanOfferCreateEntry));

			this.offerReplaceCards = new CheckBox(this);
			this.offerReplaceCards.Text = "Offer to replace SI-Card already assigned in the entry?";
			list.Add(new SerialPortConnectionControl(this.offerReplaceCards, SerialPortConnectionControlEnabledType.DisableOnConnect, CanOfferReplaceCards));

			this.reassignExistingCardUses = new CheckBox(this);
			this.reassignExistingCardUses.Text = "Reassign existing uses of SI-Cards?";
			list.Add(new SerialPortConnectionControl(this.reassignExistingCardUses, SerialPortConnectionControlEnabledType.DisableOnConnect, CanReassignExistingCardUses));

			this.blockOnFutureEvents = new CheckBox(this);
			this.blockOnFutureEvents.Text = "If entry has differing SI-Cards allocated on future events then don't allow allocation. (Otherwise will allocate to only those events for which the allocation matches the current one.)";
			list.Add(new SerialPortConnectionControl(this.blockOnFutureEvents, SerialPortConnectionControlEnabledType.DisableOnConnect, CanChooseBlockOnFutureEvents));

			this.allocateAllCardsPossibleAtOnce = new CheckBox(this);
			this.allocateAllCardsPossibleAtOnce.Text = "Allocate all possible SI-Cards for each Competitor in one go?";
			list.Add(new SerialPortConnectionControl(this.allocateAllCardsPossibleAtOnce, SerialPortConnectionControlEnabledType.DisableOnConnect, CanChooseAllocateAllCardsPossibleAtOnce));

			this.registrationNotesInteractivePrompt = new CheckBox(this);
			this.registrationNotesInteractivePrompt.Text = "Interactively show Registration Notes?";
			list.Add(new SerialPortConnectionControl(this.registrationNotesInteractivePrompt, SerialPortConnectionControlEnabledType.DisableOnConnect, null));

			return list.ToArray();
		}

		protected override bool? WriteSafetyDataForceValue => null;

		/// <summary>
		/// An option is listed only when it applies and is ticked. For example, on a relay event a
		/// ticked "create entry" box adds nothing, because CanOfferCreateEntry is false.
		/// </summary>
		protected override string[] ExtraConnectionLegends
		{
			get
			{
				List<string> list = new List<string>();
				
				if (this.CanOfferCreateEntry() && this.offerCreateEntry.Value)
				{
					list.Add("Create entry allowed");
				}

				if (this.CanOfferReplaceCards() && this.offerReplaceCards.Value)
				{
					list.Add("Replace SI-Cards allowed");
				}

				if (this.CanReassignExistingCardUses() && this.reassignExistingCardUses.Value)
				{
					list.Add("Reassign existing SI-Cards");
				}

				if (this.CanChooseBlockOnFutureEvents() && this.blockOnFutureEvents.Value)
				{
					list.Add("Block allocation if future differences");
				}

				if (this.CanChooseAllocateAllCardsPossibleAtOnce() && this.allocateAllCardsPossibleAtOnce.Value)
				{
					list.Add("Allocate all SI-Cards at once");
				}

				if (this.registrationNotesInteractivePrompt.Value)
				{
					list.Add("Interactively show Registration Notes");
				}

				return list.ToArray();
			}
		}

		/// <summary>
		/// Visibility is recomputed here because CanChooseAllocateAllCardsPossibleAtOnce depends on
		/// LimitNumberCards whenever allocation is not one-only.
		/// </summary>
		protected override void ChangeLimitNumberCards()
		{
			base.ChangeLimitNumberCards();

			this.allocateAllCardsPossibleAtOnce.Visible = this.CanChooseAllocateAllCardsPossibleAtOnce();
		}

		/// <summary>
		/// Creating entries is offered only on non-relay events.
		/// </summary>
		private bool CanOfferCreateEntry()
		{
			var theEvent = this.DataTableCacheGet.Event;

			return !theEvent.IsRelay;
		}

		/// <summary>
		/// Replacing cards applies only when cards are allocated one-only to a specific competitor.
		/// </summary>
		private bool CanOfferReplaceCards()
		{
			var combinedEvent = this.DataTableCacheGet.Event.CombinedEvent;

			return combinedEvent.CardAllocation.SpecificCompetitor && combinedEvent.CardAllocation.OneOnly;
		}

		/// <summary>
		/// Always applies, so the reassign option follows its checkbox alone.
		/// </summary>
		private bool CanReassignExistingCardUses()
		{
			return true;
		}

		/// <summary>
		/// Needs at least one future event in the combined event, plus the same
		/// specific-competitor, one-only allocation that replacing requires.
		/// </summary>
		private bool CanChooseBlockOnFutureEvents()
		{
			var theEvent = this.DataTableCacheGet.Event;

			return theEvent.CombinedEvent.FutureEvents(theEvent, false).Length > 0
				&& theEvent.CombinedEvent.CardAllocation.SpecificCompetitor
				&& theEvent.CombinedEvent.CardAllocation.OneOnly;
		}

		/// <summary>
		/// Example: with allocation not one-only and LimitNumberCards 3, the result is true. With
		/// one-only allocation that is neither per entry nor specific competitor and
		/// MaxNumberCompetitors 2, the result is also true.
		/// </summary>
		private bool CanChooseAllocateAllCardsPossibleAtOnce()
		{
			var combinedEvent = this.DataTableCacheGet.Event.CombinedEvent;

			if (!combinedEvent.CardAllocation.OneOnly)
			{
				return this.LimitNumberCards > 1;
			}

			// Specific number means you already choose each time
			// Specific competitor means exact which entry has to get what so not needed
			// Per entry means you only allocate to one of the competitors
			return !combinedEvent.CardAllocation.PerEntry && !combinedEvent.CardAllocation.SpecificCompetitor && combinedEvent.MaxNumberCompetitors > 1;
		}

		protected override bool OfferReplaceCards => this.CanOfferReplaceCards() && this.offerReplaceCards.Value;

		protected override bool ReassignExistingCardUses => this.CanReassignExistingCardUses() && this.reassignExistingCardUses.Value;

		/// <summary>
		/// Reversed compared with the others: when the option does not apply, blocking is on. Only
		/// an applicable, unticked box turns blocking off.
		/// </summary>
		protected override bool BlockOnFutureEvents => !this.CanChooseBlockOnFutureEvents() || this.blockOnFutureEvents.Value;

		protected override bool AllocateAllCardsPossibleAtOnce => this.CanChooseAllocateAllCardsPossibleAtOnce() && this.allocateAllCardsPossibleAtOnce.Value;

		protected override bool OnlyWantUnassignedCompetitors => false;

		protected override string ViewNameWithoutSiacRadioTest => "Punch Registration";

		/// <summary>
		/// Puts the screen in its idle state. Input and search stay disabled until PortOpened calls
		/// NextAssign.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			this.creatingEntry = false;
			
			Event theEvent = this.DataTableCacheGet.Event;
			this.entryNameSorter = new Entry.EntrySorter(theEvent.CombinedEvent, new Entry.SortOrder[] { Entry.SortOrder.EntryNameOnly });

			this.userInput.Label = "Name";

			// When bib numbers apply, the label offers the event's bib label as well as the name.
			if(theEvent.BibNumberApplies(false))
			{
				this.userInput.Label = SiCard.BibNumberTypeLabel(theEvent, false) + " or Name";
			}

			// Blocking on future differences is ticked again every time the view's data is shown.
			this.blockOnFutureEvents.Value = true;

			this.userInput.Enabled = false;
			this.search.Enabled = false;
			this.cancel.Visible = false;
		}

		/// <summary>
		/// When coming back from the create view, the created entries are shown with justCreated
		/// set, so a single competitor is selected at once. If that view was skipped,
		/// EntriesCreated is the empty array set when it opened, and "No entry found." is shown.
		/// </summary>
		protected override void OpenViewStartAction()
		{
			base.OpenViewStartAction();

			if (this.creatingEntry)
			{
				this.SearchResults(this.createEntryView.EntriesCreated, false, null, true);

				this.creatingEntry = false;
			}
		}

		/// <summary>
		/// The input becomes required only once the ports are open, which is the only time Search
		/// gets past PortsOpen.
		/// </summary>
		protected override void PreConnect()
		{
			base.PreConnect();

			this.userInput.Required = false;
		}

		protected override void PortOpened(ConfigBase[] masterConfigs)
		{
			base.PortOpened(masterConfigs);

			this.userInput.Required = true;

			this.NextAssign();
		}

		/// <summary>
		/// First marks the assignment as in progress, then locks searching and hides every row.
		/// Focus goes to Cancel so the operator can back out. Registration notes are queued only if
		/// the option is ticked and the notes are not empty; the prompt offers to remove the note
		/// through the application.
		/// </summary>
		private void SelectCompetitorToAssign(CompetitorAssignTo compAssignTo)
		{
			this.SetAssignInProgress(compAssignTo);

			this.userInput.Enabled = false;
			this.search.Enabled = false;
			this.cancel.Visible = true;

			for (int i = 0; i < this.resultRows.Count; i++)
			{
				this.resultRows[i].Visible = false;
			}

			this.cancel.SetFocus();

			var messagesToAcknowledge = new List<MessageAcknowledgeView.MessageToAcknowledge>();
			if (this.registrationNotesInteractivePrompt.Value && !string.IsNullOrEmpty(compAssignTo.EntryMaster.RegistrationNotes))
			{
				messagesToAcknowledge.Add(new MessageAcknowledgeView.MessageToAcknowledge(compAssignTo.EntryMaster.RegistrationNotes, SiTimingConstants.RegistrationNotesColour, new MessageAcknowledgeView.MarkAsDone("Remove Registration Note?", () => this.Application.MarkRegistrationNotesAsDone(compAssignTo.EntryMaster))));
			}
			this.messageAcknowledgeView.AcknowledgeIfNeeded(messagesToAcknowledge.ToArray(), null);
		}

		/// <summary>
		/// Clears the assignment in progress and reopens the search input. It is called from
		/// PortOpened, from a confirmed Cancel, and after declining to create an entry.
		/// </summary>
		protected override void NextAssign()
		{
			this.SetAssignInProgress(null);

			this.userInput.Clear();

			this.userInput.Enabled = true;
			this.search.Enabled = true;
			this.cancel.Visible = false;

			this.userInput.SetFocus();
		}

		/// <summary>
		/// Runs only when the ports are open, no assignment is in progress and the view validates.
		/// </summary>
		public void Search()
		{
			if (this.PortsOpen() && !this.AssignIsInProgress && this.ValidateView())
			{
				var theEvent = this.DataTableCacheGet.Event;

				List<Entry> entries = new List<Entry>();
				bool foundOnOtherEvents = false;
				bool secondarySortByName = false;

				if (theEvent.BibNumberApplies(false))
				{
					// Several entry-events can belong to one entry, so each entry is added only
					// once.
					foreach(var entryEvent in EntryEvent.FindByBibNumber(theEvent, this.userInput.Value))
					{
						if(!entries.Contains(entryEvent.Entry))
						{
							entries.Add(entryEvent.Entry);
						}
					}

					// A bib match on another event of the combined event sets foundOnOtherEvents.
					// That also skips the name search below.
					if (entries.Count == 0)
					{
						foundOnOtherEvents = Entry.GetByBibNumber(theEvent.CombinedEvent, this.userInput.Value).Length > 0;
					}
				}

				// Name search runs only when the bib search found nothing anywhere. Its results
				// are sorted by name instead of by bib.
				if(entries.Count == 0 && ! foundOnOtherEvents)
				{
					secondarySortByName = true;

					foreach(Entry entry in Entry.GetByName(theEvent.CombinedEvent, this.userInput.Value))
					{
						// Each named entry is checked on every event. It is added for the current
						// event, and a match on any other event only raises the flag, so both can
						// end up true together.
						foreach(Event thatEvent in theEvent.CombinedEvent.Events)
						{
							var entryEvents = EntryEvent.GetForEntryMaster(entry, thatEvent);

							if(entryEvents.Length > 0)
							{
								if(thatEvent == theEvent)
								{
									entries.Add(entry);
								}
								else
								{
									foundOnOtherEvents = true;
								}
							}
						}
					}
				}

				// Results are shown when something matched, when creation is not ticked, or when
				// the entry exists on another event. Only "nothing anywhere, creation ticked" asks
				// to create an entry.
				if(entries.Count > 0 || !this.offerCreateEntry.Value || foundOnOtherEvents)
				{
					this.SearchResults(entries.ToArray(), foundOnOtherEvents, secondarySortByName, false);
				}
				else
				{
					// Yes opens the create view. No shows the "No entry found." message and resets
					// the input for the next search.
					this.Application.ShowQuestion("No entry found. Would you like to create an entry?", this.CreateEntries, () =>
					{
						this.SearchResults(entries.ToArray(), foundOnOtherEvents, secondarySortByName, false);

						this.NextAssign();
					});
				}
			}
		}

		private void CreateEntries()
		{
			string suggestedName;
			BibNumberAndColour suggestedBibNumber;

			// When bib numbers apply and the input parses as an Int32, e.g. "42", the suggestion
			// is the name "Participant 42" with bib 42 and no colour. Otherwise the input becomes
			// the suggested name with no bib.
			if(this.DataTableCacheGet.Event.BibNumberApplies(false) && CommonFunctions.IsInt32(this.userInput.Value))
			{
				suggestedName = "Participant " + this.userInput.Value;
				suggestedBibNumber = new BibNumberAndColour(this.userInput.Value, null);
			}
			else
			{
				suggestedName = this.userInput.Value;
				suggestedBibNumber = BibNumberAndColour.NoBib;
			}

			// Set before the view opens so that OpenViewStartAction knows to show the new entries
			// on return.
			this.creatingEntry = true;

			this.createEntryView.SetCreateEntryParameters(suggestedName, suggestedBibNumber);
			this.Application.OpenView(this.createEntryView);
		}

		/// <summary>
		/// secondarySortByName is null for newly created entries, which are ordered only by whether
		/// they need a card.
		/// </summary>
		private void SearchResults(Entry[] findEntries, bool foundOnOtherEvents, bool? secondarySortByName, bool justCreated)
		{
			// Hide all
			for (int i = 0; i < this.resultRows.Count; i++)
			{
				this.resultRows[i].Visible = false;
			}

			if (findEntries.Length == 0)
			{
				if(foundOnOtherEvents)
				{
					this.Application.ShowMessage("Entry found but not on this event.");
				}
				else
				{
					this.Application.ShowMessage("No entry found.");
				}
			}
			else
			{
				// Collects the assignable competitors of every matched entry. futureEventsBlocking
				// becomes true if any entry reports blocking.
				List<CompetitorAssignTo> compAssignTos = new List<CompetitorAssignTo>();

				bool futureEventsBlocking = false;

				foreach (Entry findEntry in findEntries)
				{
					var competitorAssignToResults = this.CompetitorsAvailableToAddTo(findEntry);

					compAssignTos.AddRange(competitorAssignToResults.CompetitorAssignTo);

					if(competitorAssignToResults.FutureEventsBlocking)
					{
						futureEventsBlocking = true;
					}
				}

				// A new entry with exactly one target skips the list and is selected at once.
				if(justCreated && compAssignTos.Count == 1)
				{
					this.SelectCompetitorToAssign(compAssignTos[0]);
				}
				else if (compAssignTos.Count == 0)
				{
					// When nothing is assignable, the future-events message takes priority over
					// the generic one.
					if(futureEventsBlocking)
					{
						this.Application.ShowMessage("SI-Card(s) allocated in future event(s) mean no SI-Cards can be allocated.");
					}
					else
					{
						this.Application.ShowMessage("No competitors found who need SI-Cards allocating.");
					}
				}
				else
				{
					var indexSorted = compAssignTos.ToArray();

					// Array.Sort is not stable, so rows that tie on every key keep no guaranteed
					// order.
					Array.Sort(indexSorted, (x, y) =>
					{
						// Needing allocating one at the top
						int ret = -this.CompetitorAssignToNeedsCard(x).CompareTo(this.CompetitorAssignToNeedsCard(y));

						// Negating the bool comparison puts true, "needs a card", first. The name
						// or bib tie-break applies only when secondarySortByName is non-null.
						if (ret == 0 && secondarySortByName.HasValue)
						{
							if (secondarySortByName.Value)
							{
								// Falls back to the entry name sorter when competitor names are
								// not used or either side has no competitor.
								if (!this.DataTableCacheGet.Event.CombinedEvent.NameStyleType.UseCompetitorNames
									|| x.Competitor == null || y.Competitor == null)
								{
									ret = this.entryNameSorter.Compare(x.EntryMaster, y.EntryMaster);
								}
								else
								{
									ret = x.Competitor.ForenameSurname.CompareTo(y.Competitor.ForenameSurname);
								}
							}
							else
							{
								ret = BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), false);
							}
						}

						return ret;
					});

					// Rows grow by one whenever i reaches the current count, so the list always
					// covers the longest result shown so far.
					for (int i = 0; i < indexSorted.Length; i++)
					{
						// Add another row if don't have enough
						if (i == this.resultRows.Count)
						{
							var row = new CustomControl<ResultRow>(this.resultPanel, new ResultRow(this), false);
							// Clearing a row hides it rather than emptying its contents.
							row.ClearDelegate = () => row.Visible = false;
							this.resultRows.Add(row);
						}

						this.resultRows[i].InnerControl.ShowEntry(indexSorted[i]);
						this.resultRows[i].Visible = true;
					}

					// At least one row is visible at this point, so index 0 exists.
					this.resultRows[0].SetFocus();
				}
			}
		}

		/// <summary>
		/// True when any needed card slot is still null. For example, slots {1234, null} give true,
		/// while {1234} gives false.
		/// </summary>
		private bool CompetitorAssignToNeedsCard(CompetitorAssignTo compAssignTo)
		{
			foreach (int? cardNumber in compAssignTo.CardNumbersNeeded)
			{
				if (cardNumber == null)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// There is no early return, so every test runs and any single match sets ret.
		/// </summary>
		protected override bool CompetitorMeetsSearchCriteria(Competitor competitor)
		{
			bool ret = false;

			// Only do name matching if have competitor names.
			// Because competitor surnames from relay upgrade may be left in
			if (competitor.Entry.CombinedEvent.NameStyleType.UseCompetitorNames && !ForenameSurname.IsNullOrEmpty(competitor.ForenameSurname) && competitor.NameMatchesSearchCriteria(this.userInput.Value))
			{
				ret = true;
			}

			// Don't only do name matching if don't have competitor names because competitor surnames
			if (competitor.Entry.CombinedEvent.NameStyleType.UseEntryNames(competitor.Entry.Competitors.Length) && !string.IsNullOrEmpty(competitor.Entry.EntryName) && competitor.Entry.EntryName.ToLower().Contains(this.userInput.Value.ToLower()))
			{
				ret = true;
			}

			// Bib numbered per entry
			if (competitor.Entry.CombinedEvent.BibNumberTypeEntry != null && competitor.Entry.BibNumberAndColour.Number == this.userInput.Value)
			{
				ret = true;
			}

			// Bib numbered per competitor
			if (competitor.Entry.CombinedEvent.BibNumberTypeCompetitor != null && competitor.BibNumberAndColour.Number == this.userInput.Value)
			{
				ret = true;
			}

			// Bib numbered per entry-event
			if (this.DataTableCacheGet.Event.BibNumberTypeEntryEvent != null)
			{
				foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(competitor.Entry, this.DataTableCacheGet.Event))
				{
					if (entryEvent.BibNumberAndColour.Number == this.userInput.Value)
					{
						ret = true;
					}
				}
			}

			// Bib numbered relay leg e.g. 1.3
			if (this.DataTableCacheGet.Event.IsRelay && RelayClass.ParseBibNumber(this.userInput.Value, out var teamNo, out var legNo, out var paralleNo))
			{
				foreach (var entryEvent in EntryEvent.GetForEntryMaster(competitor.Entry, this.DataTableCacheGet.Event))
				{
					if (entryEvent.RelayTeam.TeamNumber == teamNo)
					{
						if(legNo == null)
						{
							ret = true;
						}
						else if(entryEvent.RelayLegAndParallelNumber.LegNumber == legNo.Value)
						{
							if (paralleNo == null)
							{
								ret = true;
							}
							else if(entryEvent.RelayLegAndParallelNumber.ParallelNumber == paralleNo.Value)
							{
								ret = true;
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Confirming calls NextAssign, which drops the assignment in progress; declining does
		/// nothing.
		/// </summary>
		private void Cancel()
		{
			this.Application.ShowQuestion("Are you sure you want to cancel?", this.NextAssign, null);
		}

		/// <summary>
		/// Collects the details for a new entry, prefilled from the suggestions the parent set. It
		/// holds one CompetitorControl per minimum competitor and one EntryEventControl per
		/// entry-event key. Saving writes everything in one transaction, and EntriesCreated then
		/// hands the result back to the parent.
		/// </summary>
		private class PunchRegistrationCreateEntryView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
		{
			private const string EntryEventKeyChangedError = "The combination of Events and/or Maximum Courses per Entry has changed.";

			private string suggestedName;
			private BibNumberAndColour suggestedBibNumber;

			/// <summary>
			/// Reset to empty on every open. Only a successful save replaces it.
			/// </summary>
			private Entry[] entriesCreated;

			private BibNumberControl<DataTableCacheGetEvent> bibNumberEntryMaster;
			private TextBoxText entryName;
			private LayoutPanel competitorPanel;
			private List<CompetitorControl> competitorControls;
			private LayoutPanel entryEventPanel;
			private List<EntryEventControl> entryEventControls;
			private Button saveButtonAtBottom;
			private Button skip;

			public PunchRegistrationCreateEntryView(SiTiming application, View parentView)
				: base(application, parentView, false)
			{
			}

			protected override void DelayedBuild()
			{
				// Registers ReloadData with the base view's transaction reload.
				base.AddTransactionReloadData(this.ReloadData);

				// The bib config comes from the combined event's entry bib type, and may be null.
				this.bibNumberEntryMaster = new BibNumberControl<DataTableCacheGetEvent>(this, this, this.GetEntryMasterBibNumberTypeConfig);

				this.entryName = new TextBoxText(this);
				this.entryName.Label = "Entry Name";

				this.competitorPanel = new LayoutPanel(this, false);
				this.competitorControls = new List<CompetitorControl>();

				this.entryEventPanel = new LayoutPanel(this, false);
				this.entryEventControls = new List<EntryEventControl>();

				var buttonPanel = new LayoutPanel(this, true);

				this.saveButtonAtBottom = new Button(buttonPanel);
				this.saveButtonAtBottom.Text = "Save New Entry";
				this.saveButtonAtBottom.SetImage("Save.gif");
				this.saveButtonAtBottom.ClickDelegate = this.SaveFromButton;

				this.skip = new Button(buttonPanel);
				this.skip.Text = "Don't Create Entry";
				this.skip.ClickDelegate = this.Skip;
			}

			public override string GetName()
			{
				return "Punch Registration Create Entry";
			}

			protected override void OpenViewShowData()
			{
				base.OpenViewShowData();
				
				this.entriesCreated = new Entry[0];

				var combinedEvent = this.DataTableCacheGet.Event.CombinedEvent;

				// The form is built for the minimum number of competitors, which is also the
				// number CreateNewWithMinNumberCompetitors gives the saved entry.
				int numberCompetitors = combinedEvent.MinNumberCompetitors;

				this.bibNumberEntryMaster.Configure();

				if(combinedEvent.BibNumberTypeEntry != null)
				{
					this.bibNumberEntryMaster.Value = this.suggestedBibNumber;
				}

				this.entryName.Visible = combinedEvent.NameStyleType.UseEntryNames(numberCompetitors);
				this.entryName.Required = this.entryName.Visible;

				if (this.entryName.Visible)
				{
					this.entryName.Value = this.suggestedName;
				}

				// If necessary add more
				for (int i = 0; i < numberCompetitors; i++)
				{
					if (this.competitorControls.Count == i)
					{
						// The constructor adds the control to competitorControls, so index i
						// exists right after this.
						new CompetitorControl(this);
					}

					this.competitorControls[i].Configure(true);
				}

				// Configure unused on non-existing and hide ones not used but already exist
				for (int i = numberCompetitors; i < this.competitorControls.Count; i++)
				{
					this.competitorControls[i].Configure(false);
				}

				var entryEventKeys = this.GetEntryEventKeys();

				// If necessary add more
				for (int i = 0; i < entryEventKeys.Length; i++)
				{
					if (this.entryEventControls.Count == i)
					{
						new EntryEventControl(this);
					}

					this.entryEventControls[i].SetEntryEventKey(entryEventKeys[i]);
				}

				// Hide the rest
				for (int i = entryEventKeys.Length; i < this.entryEventControls.Count; i++)
				{
					this.entryEventControls[i].SetEntryEventKey(null);
				}
			}

			/// <summary>
			/// ReloadData uses the same key list, so both methods must keep calling this one.
			/// </summary>
			private EntryEventKey[] GetEntryEventKeys()
			{
				return EntryEventKey.GetKeys(this.DataTableCacheGet.Event.CombinedEvent.FutureEvents(this.DataTableCacheGet.Event, true));
			}

			/// <summary>
			/// Throws when the keys no longer line up one-for-one with the controls. That happens
			/// when there are more keys than controls, or when a control's key differs (by !=) from
			/// the key at its position, with null past the end.
			/// </summary>
			private void ReloadData()
			{
				// Just in case something like an event has been deleted elsewhere, actually leave as is because if a
				// transaction happens in a second window we will save the entry here. Yeah don't remove this!
				var entryEventKeys = this.GetEntryEventKeys();

				for (int i = 0; i < entryEventKeys.Length; i++)
				{
					if (this.entryEventControls.Count == i)
					{
						throw new InvalidOperationException(EntryEventKeyChangedError);
					}

					this.entryEventControls[i].ReloadEntryEventKey(entryEventKeys[i]);
				}

				// Hide the rest
				for (int i = entryEventKeys.Length; i < this.entryEventControls.Count; i++)
				{
					this.entryEventControls[i].ReloadEntryEventKey(null);
				}
			}

			private BibNumberTypeConfig GetEntryMasterBibNumberTypeConfig()
			{
				return this.DataTableCacheGet.Event.CombinedEvent.BibNumberTypeEntry;
			}

			/// <summary>
			/// Every check runs without short-circuiting, so all invalid fields are flagged
			/// together. Only the active competitor controls are validated; entry-event controls
			/// without a key pass.
			/// </summary>
			protected override bool ExtraValidation()
			{
				bool ret = base.ExtraValidation();

				var combinedEvent = this.DataTableCacheGet.Event.CombinedEvent;

				if (!this.bibNumberEntryMaster.Validate(new Entry.BibNumberTypeValidatorEntry(combinedEvent), null)) { ret = false; }

				for (int i = 0; i < combinedEvent.MinNumberCompetitors; i++)
				{
					if (!this.competitorControls[i].Validate()) { ret = false; }
				}

				foreach (var entryEventControl in this.entryEventControls)
				{
					if (!entryEventControl.Validate()) { ret = false; }
				}

				return ret;
			}

			/// <summary>
			/// Adds the name questions of the active competitor controls to the base questions.
			/// </summary>
			public override MultipleQuestion[] SaveQuestions
			{
				get
				{
					List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);

					for (int i = 0; i < this.DataTableCacheGet.Event.CombinedEvent.MinNumberCompetitors; i++)
					{
						questions.AddRange(this.competitorControls[i].SaveQuestions);
					}

					return questions.ToArray();
				}
			}

			public void Save()
			{
				// Filled inside the transaction but copied to the field only in the second
				// callback, so a failed save leaves EntriesCreated empty.
				Entry[] entriesCreated = null;

				this.RunTransactionShowError(transaction =>
				{
					entriesCreated = this.CreateEntries(transaction);
				}, () =>
				{
					this.entriesCreated = entriesCreated;

					this.Application.CloseView();
				});
			}

			/// <summary>
			/// The entry is saved first, then its competitors and then its entry-events. Competitor
			/// i is filled from competitorControls[i], which relies on the entry having exactly the
			/// MinNumberCompetitors competitors built in OpenViewShowData.
			/// </summary>
			private Entry[] CreateEntries(DataTransaction transaction)
			{
				List<Entry> entriesCreated = new List<Entry>();
				
				var newEntry = Entry.CreateNewWithMinNumberCompetitors(this.DataTableCacheGet.Event.CombinedEvent);

				newEntry.BibNumberAndColour = this.bibNumberEntryMaster.Value;

				// The entry name is written only when the event uses entry names for this
				// competitor count, matching the visibility rule used when the form opened.
				if (newEntry.CombinedEvent.NameStyleType.UseEntryNames(newEntry.Competitors.Length))
				{
					newEntry.EntryName = this.entryName.Value;
				}

				newEntry.Save(transaction, false, false);

				entriesCreated.Add(newEntry);

				for (int i = 0; i < newEntry.Competitors.Length; i++)
				{
					this.competitorControls[i].UpdateCompetitor(newEntry.Competitors[i]);

					newEntry.Competitors[i].Save(transaction, false, false);
				}

				foreach (var entryEventControl in this.entryEventControls)
				{
					entryEventControl.Save(transaction, newEntry);
				}
				
				return entriesCreated.ToArray();
			}

			/// <summary>
			/// Goes through the application's save action, so the button behaves like the view's
			/// own save.
			/// </summary>
			private void SaveFromButton()
			{
				this.Application.DoAction(WinAction.Save);
			}

			/// <summary>
			/// Closes without saving, so the parent sees no created entries.
			/// </summary>
			private void Skip()
			{
				this.Application.CloseView();
			}

			/// <summary>
			/// Must be called before the view opens, because OpenViewShowData and the child
			/// controls read these suggestions.
			/// </summary>
			public void SetCreateEntryParameters(string suggestedName, BibNumberAndColour suggestedBibNumber)
			{
				this.suggestedName = suggestedName;
				this.suggestedBibNumber = suggestedBibNumber;
			}

			public Entry[] EntriesCreated => this.entriesCreated;

			/// <summary>
			/// Each control adds itself to the view's list. The title uses the list count, giving
			/// "Competitor 1", "Competitor 2" and so on.
			/// </summary>
			private class CompetitorControl : LayoutPanel
			{
				private PunchRegistrationCreateEntryView view;

				private bool active;
				private Label blankRow;
				private Label title;
				private ForenameSurnameControl forenameSurname;
				private BibNumberControl<DataTableCacheGetEvent> bibNumber;

				public CompetitorControl(PunchRegistrationCreateEntryView view)
					: base(view.competitorPanel, false)
				{
					this.view = view;

					view.competitorControls.Add(this);

					// The spacer goes into the shared competitor panel rather than this control,
					// so it sits between competitor blocks.
					this.blankRow = new Label(view.competitorPanel);

					this.title = new Label(this);
					this.title.SetFont(Label.FontType.Title);
					this.title.Text = "Competitor " + view.competitorControls.Count;

					this.forenameSurname = new ForenameSurnameControl(this);

					this.bibNumber = new BibNumberControl<DataTableCacheGetEvent>(view, this, () => this.GetCompetitorBibNumberTypeConfig());
				}

				/// <summary>
				/// An inactive control hides its name fields, and its bib config becomes null
				/// through GetCompetitorBibNumberTypeConfig.
				/// </summary>
				public void Configure(bool active)
				{
					this.active = active;

					var combinedEvent = this.view.DataTableCacheGet.Event.CombinedEvent;

					this.forenameSurname.Visible = active && combinedEvent.NameStyleType.UseCompetitorNames;
					this.forenameSurname.Required = this.forenameSurname.Visible;

					if (this.forenameSurname.Visible)
					{
						// Try and split a name into forename and surname
						this.forenameSurname.Value = NameStyleType.StandardSplitLegacy(this.view.suggestedName);
					}

					this.bibNumber.Configure();

					if(this.bibNumber.GotConfig)
					{
						this.bibNumber.Value = this.view.suggestedBibNumber;
					}

					// The border and title appear only when the event allows more than one
					// competitor and this block shows something. With MaxNumberCompetitors 1 there
					// is never a title.
					bool configure = combinedEvent.MaxNumberCompetitors > 1 && (this.forenameSurname.Visible || this.bibNumber.GotConfig);

					this.Border = configure;

					this.blankRow.Visible = configure;
					this.title.Visible = configure;
				}

				private BibNumberTypeConfig GetCompetitorBibNumberTypeConfig()
				{
					if (!this.active)
					{
						return null;
					}

					return this.view.DataTableCacheGet.Event.CombinedEvent.BibNumberTypeCompetitor;
				}

				/// <summary>
				/// Both checks always run, so both fields can be flagged at once.
				/// </summary>
				public bool Validate()
				{
					bool ret = true;

					if (!this.forenameSurname.Validate()) { ret = false; }

					if (!this.bibNumber.Validate(new Entry.BibNumberTypeValidatorCompetitor(this.view.DataTableCacheGet.Event.CombinedEvent), null)) { ret = false; }

					return ret;
				}

				public MultipleQuestion[] SaveQuestions
				{
					get
					{
						var questions = new List<MultipleQuestion>();

						questions.AddRange(this.forenameSurname.SaveQuestions);

						return questions.ToArray();
					}
				}

				/// <summary>
				/// The name is copied only when competitor names are used; the bib value is always
				/// copied.
				/// </summary>
				public void UpdateCompetitor(Competitor competitor)
				{
					if (competitor.Entry.CombinedEvent.NameStyleType.UseCompetitorNames)
					{
						competitor.ForenameSurname = this.forenameSurname.Value;
					}
					
					competitor.BibNumberAndColour = this.bibNumber.Value;
				}
			}

			/// <summary>
			/// The first control built sees a count of 1 and stays disabled. SetEntryEventKey
			/// always ticks it, so the first key is always created.
			/// </summary>
			private class EntryEventControl : LayoutPanel
			{
				private PunchRegistrationCreateEntryView view;

				private EntryEventKey entryEventKey;
				private CheckBox createEntryEvent;
				private BibNumberControl<DataTableCacheGetEvent> bibNumberEntryEvent;

				public EntryEventControl(PunchRegistrationCreateEntryView view)
					: base(view.entryEventPanel, true)
				{
					this.view = view;

					view.entryEventControls.Add(this);

					this.createEntryEvent = new CheckBox(this);
					// Needs to be disabled and always true if there is only one event
					this.createEntryEvent.Enabled = view.entryEventControls.Count > 1;
					this.createEntryEvent.ChangeDelegate = this.ChangeCreateEntryForEvent;

					this.bibNumberEntryEvent = new BibNumberControl<DataTableCacheGetEvent>(view, this, () => this.GetEntryEventBibNumberTypeConfig());
				}

				private void ChangeCreateEntryForEvent()
				{
					this.Configure();
				}

				/// <summary>
				/// The checkbox is hidden when there is no key or the event takes a single event
				/// and a single course per entry. The tick is reset to true each time.
				/// </summary>
				public void SetEntryEventKey(EntryEventKey entryEventKey)
				{
					this.entryEventKey = entryEventKey;
					
					this.createEntryEvent.Visible = entryEventKey != null && !entryEventKey.Event.IsSingleEventAndSingleCoursePerEntry;

					this.bibNumberEntryEvent.Configure();

					if (this.bibNumberEntryEvent.GotConfig)
					{
						this.bibNumberEntryEvent.Value = this.view.suggestedBibNumber;
					}

					this.createEntryEvent.Value = true;

					if (entryEventKey != null)
					{
						this.createEntryEvent.Text = entryEventKey.Title;
					}

					this.Configure();
				}

				/// <summary>
				/// Accepts only the identical key, keeping a half-filled form from being saved
				/// against changed events.
				/// </summary>
				public void ReloadEntryEventKey(EntryEventKey newEntryEventKey)
				{
					if (this.entryEventKey != newEntryEventKey)
					{
						throw new InvalidOperationException(EntryEventKeyChangedError);
					}

					this.entryEventKey = newEntryEventKey;
				}

				/// <summary>
				/// The bib field can be edited only while the entry-event is ticked for creation.
				/// </summary>
				private void Configure()
				{
					// Only enable bib number if is active
					this.bibNumberEntryEvent.Enabled = this.createEntryEvent.Value;
				}

				private BibNumberTypeConfig GetEntryEventBibNumberTypeConfig()
				{
					if (this.entryEventKey == null)
					{
						return null;
					}

					return this.entryEventKey.Event.BibNumberTypeEntryEvent;
				}

				/// <summary>
				/// Controls without a key, or unticked ones, always pass validation.
				/// </summary>
				public bool Validate()
				{
					bool ret = true;
					
					if (this.entryEventKey != null)
					{
						if (this.createEntryEvent.Value)
						{
							if (!this.bibNumberEntryEvent.Validate(new EntryEvent.BibNumberTypeValidatorEntryEvent(this.entryEventKey.Event), null)) { ret = false; }
						}
					}

					return ret;
				}
				
				/// <summary>
				/// Creates the entry-event only for a present key with the box ticked, using the
				/// bib typed for it.
				/// </summary>
				public void Save(DataTransaction transaction, Entry entry)
				{
					if (this.entryEventKey != null && this.createEntryEvent.Value)
					{
						var entryEvent = new EntryEvent(entry, this.entryEventKey);

						entryEvent.BibNumberAndColour = this.bibNumberEntryEvent.Value;

						entryEvent.Save(transaction, false, false);
					}
				}
			}
		}

		/// <summary>
		/// A fixed-layout WinForms row: a 75x48 Select button on the left, an optional colour
		/// circle at x 81, and two text lines to its right.
		/// </summary>
		private class ResultRow : System.Windows.Forms.UserControl
		{
			private System.Windows.Forms.Button select;
			private System.Windows.Forms.Panel canvas;
			private System.Windows.Forms.Label entryDetails;
			private System.Windows.Forms.Label registrationNotes;
			private PunchRegistrationViewBase view;
			private RegistrationPunchAllocateViewBase.CompetitorAssignTo competitor;
			private Color? statusColour;


			public ResultRow(PunchRegistrationViewBase view)
			{
				this.view = view;

				this.Height = 61;

				this.select = new System.Windows.Forms.Button();
				this.select.Font = Fonts.Default;
				this.select.Text = "Select";
				this.select.Location = new Point(3, 3);
				this.select.Height = 48;
				this.select.Width = 75;
				this.select.Click += this.select_Click;
				this.Controls.Add(this.select);

				this.canvas = new System.Windows.Forms.Panel();
				this.canvas.Top = 3;
				this.canvas.Left = 81;
				this.canvas.Paint += this.canvas_Paint;
				this.Controls.Add(this.canvas);

				this.entryDetails = new System.Windows.Forms.Label();
				this.entryDetails.Font = Fonts.BigLabel;
				this.entryDetails.AutoSize = true;
				this.entryDetails.Top = 3;
				this.entryDetails.Left = 81;
				this.entryDetails.Height = 24;
				this.Controls.Add(this.entryDetails);
				
				this.registrationNotes = new System.Windows.Forms.Label();
				this.registrationNotes.Font = Fonts.BigLabel;
				this.registrationNotes.AutoSize = true;
				this.registrationNotes.Top = 27;
				this.registrationNotes.Left = 81;
				this.registrationNotes.Height = 24;
				this.Controls.Add(this.registrationNotes);
			}

			/// <summary>
			/// Details are drawn green when any card slot is still unfilled. A bib colour shows a
			/// 28x28 circle and pushes the details from x 81 to x 111; otherwise the canvas
			/// collapses to zero size.
			/// </summary>
			public void ShowEntry(RegistrationPunchAllocateViewBase.CompetitorAssignTo competitor)
			{
				this.competitor = competitor;

				bool someMissing = false;

				foreach(var cardNumber in competitor.CardNumbersNeeded)
				{
					if(cardNumber == null)
					{
						someMissing = true;
						break;
					}
				}

				this.statusColour = competitor.BibColour;
				if(this.statusColour == null)
				{
					this.canvas.Size = new Size(0, 0);
					this.entryDetails.Left = 81;
				}
				else
				{
					this.canvas.Size = new Size(28, 28);
					this.entryDetails.Left = 81 + 30;
				}

				// WinForms labels treat "&" as a mnemonic prefix, so it is doubled to show it
				// literally.
				this.entryDetails.Text = competitor.EntryDetailsForDisplay.Replace("&", "&&");
				this.entryDetails.ForeColor = someMissing ? Color.Green : Color.Black;

				this.registrationNotes.Text = competitor.EntryMaster.RegistrationNotes.Replace("&", "&&");
				this.registrationNotes.ForeColor = SiTimingConstants.RegistrationNotesColour;

				this.select.Enabled = true;
			}

			/// <summary>
			/// Picking a row starts the assignment for that competitor.
			/// </summary>
			private void select_Click(object sender, EventArgs e)
			{
				this.view.SelectCompetitorToAssign(this.competitor);
			}

			private void canvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
			{
				if(this.statusColour != null)
				{
					// The circle is sized from the canvas height, so it is only drawn at a visible
					// size when a colour set the canvas to 28x28.
					WinApplication.DrawStatusCircle(e.Graphics, new Point(0, 0), this.canvas.Height, this.statusColour.Value);
				}
			}
		}
	}
}
