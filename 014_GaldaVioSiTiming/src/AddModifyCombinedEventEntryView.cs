/*
 * Adds or edits one competitor entry across every event of a combined event. One master control
 * holds the competitors, and one nested panel per event key (event plus entry order) holds that
 * event's tick box, SI cards, class, bib, start time and competitive flag. OpenViewShowData sizes
 * and fills the panels from the cached combined event and, when modifying, the cached Entry. Save
 * runs one transaction: it saves the master first, then every active panel's PreSave (card
 * reassignment), then every panel's Save. Card numbers typed in one panel are copied forward to
 * later panels, and archive search results only fill empty first-card slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class AddModifyCombinedEventEntryView : AddModifyEntryMasterViewBase, ISaveView
	{
		/// <summary>
		/// Fixed at construction. It selects editing the cached Entry or creating a new one,
		/// enables card copying between panels only when adding, and decides whether a successful
		/// save closes the view or clears it.
		/// </summary>
		private bool isModify;
		private Button searchArchive;
		/// <summary>
		/// A pool of panels that grows but never shrinks; a panel whose key is null is inactive and
		/// hidden.
		/// </summary>
		private List<EntryEventControl> entryEventControls;

		/// <summary>
		/// True only when an entry has exactly one competitor and the card allocation allows one
		/// card, in which case panels show a single card textbox instead of the multi-card grid.
		/// </summary>
		private static bool UseSingleSiCard(CombinedEvent combinedEvent)
		{
			return combinedEvent.MaxNumberCompetitors == 1 && combinedEvent.CardAllocation.OneOnly;
		}

		public static bool UseSingleSiCardOnEntryView(Event eventObj)
		{
			return UseSingleSiCard(eventObj.CombinedEvent) && eventObj.IsSingleEventAndSingleCoursePerEntry;
		}

		public AddModifyCombinedEventEntryView(SiTiming application, View parentView, bool isModify)
			: base(application, parentView)
		{
			this.isModify = isModify;
		}

		/// <summary>
		/// Controls appear in creation order: master control, archive button and spacer label, then
		/// the panels added later in OpenViewShowData. ChangeCompetitors is handed to the master
		/// control so competitor edits reach every panel.
		/// </summary>
		protected override void DelayedBuild()
		{
			BuildEntryMasterControl(isModify, false, ChangeCompetitors);
			searchArchive = new Button(this);
			searchArchive.Text = "Find in Archive";
			searchArchive.SetImage("Find.gif");
			searchArchive.ClickDelegate = SearchArchive;

			new Label(this);

			entryEventControls = new List<EntryEventControl>();
		}

		public override string GetName()
		{
			if (!isModify)
				return "Add Combined Event Entry";
			else
				return "Modify Combined Event Entry";
		}

		/// <summary>
		/// The view is refused for relay combined events, and for a combined event with a single
		/// event allowing only one course per entry.
		/// </summary>
		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();
			CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();
			if (combinedEvent.IsRelay)
				canShow = false;
			if (combinedEvent.Events.Length == 1 && combinedEvent.Events[0].MaximumCoursesPerEntryToUse == 1)
				canShow = false;
			return canShow;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();

			searchArchive.Visible = combinedEvent.MaxNumberCompetitors > 0; 

			// Reuses existing panels and adds only the missing ones. For example, 3 keys with 2
			// panels creates a third panel; 2 keys with 4 panels gives panels 2 and 3 a null key,
			// so they hide and become inactive.
			EntryEventKey[] entryEventKeys = EntryEventKey.GetKeys(combinedEvent.Events);
			int ptr;
			for (ptr = 0; ptr < entryEventKeys.Length; ++ptr)
			{
				if (entryEventControls.Count == ptr)
					entryEventControls.Add(new EntryEventControl(this));
				entryEventControls[ptr].SetEntryEventKey(entryEventKeys[ptr]);
			}
			for (; ptr < entryEventControls.Count; ++ptr)
				entryEventControls[ptr].SetEntryEventKey(null);

			// In modify mode each active panel looks up its EntryEvent under the cached Entry. A
			// panel with none is shown unticked, and only the events found are passed to the
			// master control.
			if (!isModify)
				InitialiseControlsForAddNew();
			else
			{
				Entry entryMaster = DataTableCacheGet<Entry>();
				List<EntryEvent> entryEvents = new List<EntryEvent>();
				foreach (EntryEventControl entryEventControl in entryEventControls)
				{
					if (entryEventControl.Active)
					{
						EntryEvent entryEvent = EntryEvent.GetForEntryMaster(entryMaster, entryEventControl.EntryEventKey);
						entryEventControl.ShowData(entryMaster, entryEvent);
						if (entryEvent != null)
							entryEvents.Add(entryEvent);
					}
				}
				EntryMasterControl.RefreshData(entryMaster, entryEvents.ToArray());
			}
		}

		/// <summary>
		/// Resets the master control and all active panels to blank; it is also reused after a
		/// successful save in add mode.
		/// </summary>
		private void InitialiseControlsForAddNew()
		{
			EntryMasterControl.RefreshData(null, null);

			foreach (EntryEventControl entryEventControl in entryEventControls)
			{
				if (entryEventControl.Active)
					entryEventControl.ShowData(null, null);
			}
		}

		private void ChangeCompetitors(string[] competitorRepresentations, int? previousCompetitorNoRemoved)
		{
			foreach (EntryEventControl entryEventControl in entryEventControls)
				entryEventControl.SetCompetitors(competitorRepresentations, previousCompetitorNoRemoved);
		}

		/// <summary>
		/// Only in add mode: copies a card number into the same competitor/card slot of each active
		/// panel after the one where it was typed, and only where that slot is empty. With panels
		/// A, B and C, typing 123 in B's slot (0,0) fills C's empty (0,0) but leaves A untouched,
		/// because filling starts only after B is passed.
		/// </summary>
		private void ChangeCardNumber(EntryEventKey entryEventKeyChangedOn, int compPtr, int cardPtr, int cardNumber)
		{
			if (!isModify)
			{
				bool filling = false;
				foreach (EntryEventControl entryEventControl in entryEventControls)
				{
					if (entryEventControl.Active)
					{
						if (filling && entryEventControl.GetCardNumber(compPtr, cardPtr) == null)
							entryEventControl.SetCardNumber(compPtr, cardPtr, cardNumber);
						if (entryEventControl.EntryEventKey == entryEventKeyChangedOn)
							filling = true;
					}
				}
			}
		}

		protected override bool ExtraValidation()
		{
			// The base check and the panel checks both run, so errors from each are shown together
			// instead of stopping at the first failure.
			bool validated = base.ExtraValidation();

			if (!EntryEventControl.Validate(this))
				validated = false;

			return validated;
		}

		public override MultipleQuestion[] SaveQuestions
		{
			get
			{
				// Base questions come first, followed by each active panel's questions in panel
				// order.
				List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
				foreach (EntryEventControl entryEventControl in entryEventControls)
				{
					if (entryEventControl.Active)
						questions.AddRange(entryEventControl.SaveQuestions);
				}
				return questions.ToArray();
			}
		}

		public void Save()
		{
			// Inside the transaction the master is saved before the panels so a new Entry exists
			// for them. Every panel's PreSave runs before any panel's Save, so all card
			// reassignments happen before event entries and cards are written. The completion
			// delegate closes the view after a modify, or clears and reinitialises it after an
			// add; exceptions go to LogException.
			Application.Database.RunTransactionWithRetries(delegate(DataTransaction transaction)
			{
				Entry entryMaster;
				if (isModify)
					entryMaster = DataTableCacheGet<Entry>();
				else
					entryMaster = new Entry(DataTableCacheGet<CombinedEvent>());
				EntryMasterControl.Save(transaction, entryMaster);
				foreach (EntryEventControl entryEventControlPre in entryEventControls)
				{
					if (entryEventControlPre.Active)
						entryEventControlPre.PreSave(transaction, entryMaster);
				}
				foreach (EntryEventControl entryEventControl in entryEventControls)
				{
					if (entryEventControl.Active)
						entryEventControl.Save(transaction, entryMaster);
				}
			}, DataTableCacheRefresh, delegate()
			{
				if (isModify)
					Application.CloseView();
				else
				{
					ClearView();
					InitialiseControlsForAddNew();
				}
			}, Application.LogException);
		}

		/// <summary>
		/// Builds one slot per competitor from the first card (card index 0) of the earliest active
		/// panel that has one. For example, if competitor 0 has no card in panel 1 but 555 in panel
		/// 2, slot 0 becomes 555.
		/// </summary>
		private void SearchArchive()
		{
			int?[] ics = new int?[EntryMasterControl.NumberCompetitors];
			foreach (EntryEventControl eec in entryEventControls)
			{
				if (eec.Active)
				{
					for (int i = 0; i < ics.Length; ++i)
						if (eec.GetCardNumber(i, 0) != null && ics[i] == null)
							ics[i] = eec.GetCardNumber(i, 0);
				}
			}
			Search(ics, SearchFinished);
		}

		/// <summary>
		/// Writes returned numbers only into empty first-card slots of active panels, so numbers
		/// already entered are never overwritten.
		/// </summary>
		private void SearchFinished(int?[] cardNumbersOut)
		{
			foreach (EntryEventControl eec in entryEventControls)
			{
				if (eec.Active)
				{
					for (int i = 0; i < cardNumbersOut.Length; ++i)
						if (eec.GetCardNumber(i, 0) == null && cardNumbersOut[i] != null)
							eec.SetCardNumber(i, 0, (int)cardNumbersOut[i]);
				}
			}
		}

		/// <summary>
		/// Panel for one event key; with a null key it is inactive and all its controls, plus the
		/// spacer row it owns, are hidden.
		/// </summary>
		private class EntryEventControl : LayoutPanel
		{
			/// <summary>
			/// None means no existing EntryEvent was loaded; Entry means one exists; Protected
			/// means its SI cards should be protected, which locks the panel and makes PreSave and
			/// Save skip it.
			/// </summary>
			enum EntryStatus
			{
				None,
				Entry,
				Protected,
			}

			private AddModifyCombinedEventEntryView view;
			private CourseClassSelectionHelper courseClassSelectionHelper;
			private EntryStatus entryStatus;

			private CheckBox gotEntry;
			private TextBoxCardNumber cardSingle;
			private DropDownList<Class> classObj;
			private CheckBox classFilter;
			private BibNumberControl bibNumber;
			private TextBoxTime startTime;
			private NonCompetitiveControl nonComp;
			private ModifyEntryEventSiCardsControl cardsMultiple;
			private Label blankRow;
			private EntryEventKey entryEventKey;

			public static bool Validate(AddModifyCombinedEventEntryView view)
			{
				bool validated = true;

				// Collects ticked keys in panel order, so a higher entry order passes only when
				// the previous order was ticked in an earlier panel. For example, ticking order 2
				// without order 1 flags the order-2 tick box.
				List<EntryEventKey> gotEntries = new List<EntryEventKey>();
				foreach (EntryEventControl entryEventControl in view.entryEventControls)
				{
					if (entryEventControl.Active && entryEventControl.gotEntry.Value)
					{
						gotEntries.Add(entryEventControl.EntryEventKey);

						// entry order > 1 requires an entry for the previous entry order.
						if (entryEventControl.EntryEventKey.EntryOrder > 1)
						{
							EntryEventKey previousEntryEventKey = new EntryEventKey(entryEventControl.EntryEventKey.Event, entryEventControl.EntryEventKey.EntryOrder - 1);
							if (!gotEntries.Contains(previousEntryEventKey))
							{
								entryEventControl.gotEntry.ValidationError = "Cannot have this entry because there is no entry for " + previousEntryEventKey.Title + ".";
								validated = false;
							}
						}

						// cards cannot be assigned wrongly
						if (entryEventControl.cardSingle.Visible)
						{
							if (entryEventControl.cardSingle.Value != null)
							{
								// The master is null in add mode. The helper's error text, if any,
								// is attached to the card textbox.
								SiCardUsesHelper siCardUsesHelper = entryEventControl.GetSiCardUsesHelper(entryEventControl.GetExistingEntryMaster(), entryEventControl.cardSingle.Value.Value);
								if (!string.IsNullOrEmpty(siCardUsesHelper.Error))
								{
									entryEventControl.cardSingle.ValidationError = siCardUsesHelper.Error;
									validated = false;
								}
							}
						}
						else
						{
							// The grid checks each of its cards with the same helper used for the
							// single textbox.
							if (!entryEventControl.cardsMultiple.Validate(delegate(int cardNumber) { return entryEventControl.GetSiCardUsesHelper(entryEventControl.GetExistingEntryMaster(), cardNumber); }))
								validated = false;
						}

						// start time unique
						if (entryEventControl.startTime.Enabled && !EntryEvent.ValidateStartTimeUniqueCourse(entryEventControl.classObj.Value, entryEventControl.startTime.Value, entryEventControl.GetExistingEntryEvent()))
						{
							// This check runs only when the start time control is enabled, and it
							// excludes the existing EntryEvent so an entry can keep its own time.
							entryEventControl.startTime.ValidationError = "This start time is already taken on that course.";
							validated = false;
						}

						// Bib numbers are checked against the event's bib type, again excluding
						// the existing EntryEvent.
						if (!entryEventControl.bibNumber.Validate(new EntryEvent.BibNumberTypeValidatorEntryEvent(entryEventControl.entryEventKey.Event), entryEventControl.GetExistingEntryEvent()))
							validated = false;
					}
				}

				return validated;
			}

			public EntryEventControl(AddModifyCombinedEventEntryView view)
				: base(view, false)
			{
				this.view = view;
				courseClassSelectionHelper = new CourseClassSelectionHelper();

				Border = true;

				gotEntry = new CheckBox(this);
				gotEntry.ChangeDelegate = ChangeGotEntry;

				cardSingle = new TextBoxCardNumber(this);
				cardSingle.Label = "SI-Card";
				cardSingle.Required = false;
				cardSingle.ExitDelegate = ExitCardNumberSingle;

				LayoutPanel classRow = new LayoutPanel(this, true);
				classObj = new DropDownList<Class>(classRow);
				classObj.Label = "Class";
				classObj.Required = false;
				classObj.BlankMode = DropDownListBlankMode.AddBlankOption;

				classFilter = new CheckBox(classRow);
				classFilter.Text = "Show only Classes which match Gender/Date of Birth";
				classFilter.ChangeDelegate = ChangeClassFilter;

				bibNumber = new BibNumberControl(this);

				startTime = new TextBoxTime(this);
				startTime.Label = "Start Time";
				startTime.Required = false;

				nonComp = new NonCompetitiveControl(this);

				// The grid reports card exits through ExitCard so multi-card panels also copy
				// numbers forward.
				cardsMultiple = new ModifyEntryEventSiCardsControl(this.view, this, ExitCard);

				// The spacer row belongs to the view rather than the panel, and its visibility
				// follows the panel's active state.
				blankRow = new Label(view);
			}

			private void ChangeGotEntry()
			{
				// Guarded because an inactive panel has no key.
				if (entryEventKey != null)
					EnableControlsBasedOnEntry();
			}

			private void ExitCardNumberSingle(TextBox tb)
			{
				ExitCard(0, 0, cardSingle.Value);
			}

			private void ExitCard(int compPtr, int cardPtr, int? cardNumber)
			{
				// Numbers are copied forward only from a panel with no existing EntryEvent; the
				// view further restricts copying to add mode.
				if (entryStatus == EntryStatus.None && cardNumber != null)
					view.ChangeCardNumber(entryEventKey, compPtr, cardPtr, (int)cardNumber);
			}

			private void ChangeClassFilter()
			{
				RefreshClassList();
			}

			public EntryEventKey EntryEventKey
			{
				get
				{
					return entryEventKey;
				}
			}

			public bool Active
			{
				get
				{
					return entryEventKey != null;
				}
			}

			public void SetEntryEventKey(EntryEventKey entryEventKey)
			{
				this.entryEventKey = entryEventKey;

				// The grid is disabled here and re-enabled by EnableControlsBasedOnEntry only when
				// the panel is active.
				cardsMultiple.SetEvent(entryEventKey?.Event);

				cardsMultiple.Enabled = false;
				if (entryEventKey != null)
					courseClassSelectionHelper.GetCourses(entryEventKey.Event);

				CombinedEvent combinedEvent = view.DataTableCacheGet<CombinedEvent>();
				bool visible = entryEventKey != null;
				gotEntry.Visible = visible;
				cardSingle.Visible = visible && UseSingleSiCard(combinedEvent);
				if (entryEventKey != null)
					cardSingle.CardTypesAllowed = entryEventKey.Event.CardTypesAllowed;
				classObj.Visible = visible;
				// The class filter appears only when class requirements can be checked and at
				// least one of the event's classes has requirements.
				classFilter.Visible = visible && Class.CanCheckClassRequirements(combinedEvent) && Class.AnyClassesWithRequirements(courseClassSelectionHelper.AllClasses);
				bibNumber.Configure(visible ? entryEventKey.Event.BibNumberTypeEntryEvent : null);
				startTime.Visible = visible && entryEventKey.Event.UseAllocatedStartTimes;
				nonComp.Configure(entryEventKey?.Event);
				nonComp.Visible = visible;
				blankRow.Visible = visible;

				if (entryEventKey != null)
				{
					gotEntry.Text = entryEventKey.Title;
					EnableControlsBasedOnEntry();
					// This runs after EnableControlsBasedOnEntry, so the start time's enabled
					// state is overridden with the event's allocated-start-time setting until the
					// next enable pass.
					startTime.Enabled = entryEventKey.Event.UseAllocatedStartTimes;
					startTime.TimeFormat = combinedEvent.TimeFormatTimeOfDay(TimeFormatType.StartTime);
					RefreshClassList();
				}
			}

			public void ShowData(Entry entryMaster, EntryEvent entryEvent)
			{
				// Status is derived from the loaded event. A null event gives None and unticks the
				// box; an event with protected cards gives Protected, which disables the tick box
				// and every other control.
				entryStatus = EntryStatus.None;
				if (entryEvent != null)
				{
					entryStatus = EntryStatus.Entry;
					if (entryEvent.SiCardsShouldBeProtected)
						entryStatus = EntryStatus.Protected;
				}

				if (!cardSingle.Visible)
					cardsMultiple.SetEntry(entryMaster, entryEvent);

				gotEntry.Value = entryEvent != null;
				if (entryEvent != null)
				{
					if (cardSingle.Visible && entryEvent.SiCards.Length > 0)
						cardSingle.Value = entryEvent.SiCards[0].CardNumber;
					classObj.Value = null;
					if (entryEvent.Class != null)
						classObj.Value = entryEvent.Class;
					bibNumber.Value = entryEvent.BibNumberAndColour;
					startTime.Value = entryEvent.AllocatedStartTime;
					nonComp.Value = entryEvent.Competitive;
				}

				gotEntry.Enabled = entryStatus != EntryStatus.Protected;
				EnableControlsBasedOnEntry();
			}

			/// <summary>
			/// Rebuilds the class list from the event's classes. When the filter is ticked, only
			/// classes whose requirements the master control's category and genders/dates of birth
			/// meet are listed. The previous selection is restored only if it is still listed.
			/// </summary>
			private void RefreshClassList()
			{
				Class selected = classObj.Value;
				List<DropDownList<Class>.DropDownListData> data = new List<DropDownList<Class>.DropDownListData>();
				Class reSelect = null;
				foreach (Class item in courseClassSelectionHelper.AllClasses)
				{
					if (!classFilter.Value || item.RequirementsMet(Entry.GetCompetitorGenderDOBs(item.Event.CombinedEvent, view.EntryMasterControl.GetCategory(), view.EntryMasterControl.GetGenderDateOfBirths())))
					{
						data.Add(new DropDownList<Class>.DropDownListData(item.Name, item));
						if (item == selected)
							reSelect = item;
					}
				}
				classObj.Data = data.ToArray();
				if (reSelect != null)
					classObj.Value = reSelect;
			}

			private void EnableControlsBasedOnEntry()
			{
				// Fields are editable only when the panel is ticked and not protected.
				bool enabled = GotEntry() && entryStatus != EntryStatus.Protected;
				cardSingle.Enabled = enabled;
				cardsMultiple.Enabled = enabled;
				classObj.Enabled = enabled;
				bibNumber.Enabled = enabled;
				startTime.Enabled = enabled;
				nonComp.Enabled = enabled;
			}

			public void SetCompetitors(string[] compRepresentations, int? previousCompetitorNoRemoved)
			{
				// Competitor changes affect only the grid. Because class eligibility depends on
				// the competitors, a filtered class list is rebuilt.
				if (!cardSingle.Visible)
				{
					cardsMultiple.SetCompetitors(compRepresentations, previousCompetitorNoRemoved);
					EnableControlsBasedOnEntry();
				}
				if (classFilter.Value)
					RefreshClassList();
			}

			public int? GetCardNumber(int compPtr, int cardPtr)
			{
				// Slot (0,0) maps to the single textbox when it is shown; every other slot is read
				// from the grid.
				if (cardSingle.Visible && compPtr == 0 && cardPtr == 0)
					return cardSingle.Value;
				else
					return cardsMultiple.GetCardNumber(compPtr, cardPtr);
			}

			public void SetCardNumber(int compPtr, int cardPtr, int cardNumber)
			{
				if (cardSingle.Visible && compPtr == 0 && cardPtr == 0)
					cardSingle.Value = cardNumber;
				else
					cardsMultiple.SetCardNumber(compPtr, cardPtr, cardNumber);
			}

			/// <summary>
			/// An existing master exists only in modify mode.
			/// </summary>
			private Entry GetExistingEntryMaster()
			{
				if (!view.isModify)
					return null;
				else
					return view.DataTableCacheGet<Entry>();
			}

			private EntryEvent GetExistingEntryEvent()
			{
				Entry entryMaster = GetExistingEntryMaster();
				if (entryMaster == null)
					return null;
				else
					return EntryEvent.GetForEntryMaster(entryMaster, entryEventKey);
			}

			/// <summary>
			/// Card conflicts are judged against the existing EntryEvent when there is one,
			/// otherwise against the master (null in add mode), the event and the entry order.
			/// </summary>
			private SiCardUsesHelper GetSiCardUsesHelper(Entry entryMaster, int cardNumber)
			{
				EntryEvent entryEvent = GetExistingEntryEvent();
				if (entryEvent != null)
					return new SiCardUsesHelper(entryEvent, cardNumber, false, false);
				else
					return new SiCardUsesHelper(entryMaster, entryEventKey.Event, entryEventKey.EntryOrder, cardNumber);
			}

			private int[] CardNumbersToSave
			{
				get
				{
					// An unticked panel proposes no cards, so unticking is treated as removing all
					// of its cards.
					if (!GotEntry())
						return new int[0];
					else if (cardSingle.Visible)
						return ModifyEntryEventSiCardsControl.CardNumbersProposedFromSingle(cardSingle);
					else
						return cardsMultiple.AllVisibleNonNullCards;
				}
			}

			public MultipleQuestion[] SaveQuestions
			{
				get
				{
					List<MultipleQuestion> questions = new List<MultipleQuestion>();
					// Questions cover cards being removed, each card that could be reassigned from
					// elsewhere, and a class whose gender or age requirements are not met.
					questions.AddRange(ModifyEntryEventSiCardsControl.SiCardsBeingRemovedQuestions(GetExistingEntryEvent(), CardNumbersToSave));

					foreach (int cardNumber in CardNumbersToSave)
					{
						SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(GetExistingEntryMaster(), cardNumber);
						if (siCardUsesHelper.GotSiCardCouldBeReassigned)
							questions.Add(new MultipleQuestion(siCardUsesHelper.ReassignSiCardQuestion, true));
					}

					if (classObj.Value != null && Class.CanCheckClassRequirements(entryEventKey.Event.CombinedEvent) && !classObj.Value.RequirementsMet(Entry.GetCompetitorGenderDOBs(entryEventKey.Event.CombinedEvent, view.EntryMasterControl.GetCategory(), view.EntryMasterControl.GetGenderDateOfBirths())))
						questions.Add(new MultipleQuestion(classObj.Value.Name + " on " + entryEventKey.Event.Name + " has Gender and/or Age requirements which are not met with this entry. Save anyway?", true));

					return questions.ToArray();
				}
			}

			public void PreSave(DataTransaction transaction, Entry entryMasterToUpdate)
			{
				// Cards currently held elsewhere are reassigned here; protected panels are
				// skipped.
				if (entryStatus != EntryStatus.Protected)
				{
					foreach (int cardNumber in CardNumbersToSave)
					{
						SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(entryMasterToUpdate, cardNumber);
						if (siCardUsesHelper.GotSiCardCouldBeReassigned)
							siCardUsesHelper.ReassignSiCards(transaction);
					}
				}
			}

			public void Save(DataTransaction transaction, Entry entryMasterToUpdate)
			{
				if (entryStatus != EntryStatus.Protected)
				{
					// When unticked, an existing, unprotected EntryEvent is deleted with its
					// cards; a new master has nothing to delete.
					if (!GotEntry())
					{
						if (!entryMasterToUpdate.IsNewRecord)
						{
							EntryEvent existingEntryEvent = EntryEvent.GetForEntryMaster(entryMasterToUpdate, entryEventKey);
							if (existingEntryEvent != null && !existingEntryEvent.SiCardsShouldBeProtected)
								existingEntryEvent.DeleteAndSiCardsAndReassignDownloadsAndPunches(transaction);
						}
					}
					else
					{
						// An existing EntryEvent is updated when found, otherwise a new one is
						// created under the master.
						EntryEvent entryEvent = null;
						if (!entryMasterToUpdate.IsNewRecord)
							entryEvent = EntryEvent.GetForEntryMaster(entryMasterToUpdate, entryEventKey);
						if (entryEvent == null)
							entryEvent = new EntryEvent(entryMasterToUpdate, entryEventKey);

						entryEvent.Competitive = nonComp.Value;
						entryEvent.BibNumberAndColour = bibNumber.Value;

						if (cardSingle.Visible)
						{
							// If the first existing card differs from the textbox, it is deleted.
							// Length is then re-read, so a new card is created only when no card
							// remains and the textbox holds a number. When allocation is per
							// competitor, the new card is linked to the first competitor.
							if (entryEvent.SiCards.Length != 0)
							{
								if (entryEvent.SiCards[0].CardNumber != cardSingle.Value)
									entryEvent.SiCards[0].DeleteAndReassignDownloadsAndPunches(transaction, false);
							}
							if (entryEvent.SiCards.Length == 0)
							{
								if (cardSingle.Value != null)
								{
									SiCard siCard = new SiCard(entryEvent, (int)cardSingle.Value);
									if (entryEventKey.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
										siCard.Competitor = entryEvent.Entry.Competitors[0];
								}
							}
						}
						else
							cardsMultiple.Save(transaction, entryEvent);

						entryEvent.Class = classObj.Value;
						entryEvent.AllocatedStartTime = startTime.Value;
						entryEvent.Save(transaction, false, false);
						foreach (SiCard siCard in entryEvent.SiCards)
						{
							// New-record status is captured before the save, and only cards that
							// were new then look for downloads.
							bool isNew = siCard.IsNewRecord;
							siCard.Save(transaction, false, false);
							if (isNew)
								siCard.FindDownloads(transaction);
						}
					}
				}
			}

			public bool GotEntry()
			{
				return gotEntry.Value;
			}
		}
	}
}
