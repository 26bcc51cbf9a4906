/*
 * Provides a view base for adding or changing one entry across every event of a combined event. An
 * entry-master control holds the competitors, and one EntryEventControl per entry event key holds
 * that event's tick box, SI-Card numbers, class, bib number, start time and competitive flag.
 * OpenViewShowData builds or reuses one control per key, and ReloadData later throws if the keys
 * or class lists have changed. Competitor changes in the master control reach every event control
 * through ChangeCompetitors. UpdateEntryMaster saves the master and then runs PreSave on all
 * active controls before any Save, so every SI-Card reassignment is applied first.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// T restricts the data cache to one exposing a CombinedEvent; subclasses supply the add or
    /// modify behaviour and call UpdateEntryMaster and EntryEventControl.Validate.
    /// </summary>
    public abstract class AddModifyCombinedEventEntryViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetCombinedEvent
    {
        /// <summary>
        /// Thrown by ReloadData and ReloadEntryEventKey when the reloaded event keys no longer
        /// match the controls built when the view was opened.
        /// </summary>
        private const string EntryEventKeyChangedError = "The combination of Events and/or Maximum Courses per Entry has changed.";

        /// <summary>
        /// Thrown by ReloadEntryEventKey when the reloaded class list differs in length or in any
        /// element, compared position by position.
        /// </summary>
        private const string ClassesChangedError = "One or more classes have been added or removed.";

        /// <summary>
        /// A single card box is used only when the combined event allows one competitor per entry
        /// and its card allocation is OneOnly; e.g. MaxNumberCompetitors 2 gives false whatever the
        /// allocation.
        /// </summary>
        private static bool UseSingleSiCard(CombinedEvent combinedEvent)
        {
            return combinedEvent.MaxNumberCompetitors == 1 && combinedEvent.CardAllocation.OneOnly;
        }

        /// <summary>
        /// Adds the condition that the event is single-event with a single course per entry, for
        /// callers outside this class.
        /// </summary>
        public static bool UseSingleSiCardOnEntryView(Event eventObj)
        {
            return UseSingleSiCard(eventObj.CombinedEvent) && eventObj.IsSingleEventAndSingleCoursePerEntry;
        }

        /// <summary>
        /// The search control is created in the constructor, while the other controls are built in
        /// DelayedBuild.
        /// </summary>
        public AddModifyCombinedEventEntryViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            searchControl = new AddModifyEntryMasterSearchControl<T>(this);
        }

        /// <summary>
        /// Registers ReloadData to run on transaction reloads and builds the shared controls; event
        /// controls are created in OpenViewShowData because their number depends on the combined
        /// event.
        /// </summary>
        protected override void DelayedBuild()
        {
            AddTransactionReloadData(ReloadData);

            // ChangeCompetitors is passed as the callback so every event control hears about
            // competitor list changes.
            entryMasterControl = new AddModifyEntryMasterControl<T>(this, this, ChangeCompetitors);

            searchArchive = new Button(this);
            searchArchive.Text = "Find in Archive";
            searchArchive.SetImage("Find.gif");
            searchArchive.ClickDelegate = SearchArchive;

            new Label(this);

            entryEventControls = new List<EntryEventControl>();
        }

        /// <summary>
        /// The view is refused for relays and for a combined event with exactly one event allowing
        /// one course per entry; e.g. one event with MaximumCoursesPerEntryToUse 2 still shows the
        /// view.
        /// </summary>
        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;
            if (combinedEvent.IsRelay)
            {
                canShow = false;
            }
            if (combinedEvent.Events.Length == 1 && combinedEvent.Events[0].MaximumCoursesPerEntryToUse == 1)
            {
                canShow = false;
            }
            return canShow;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            entryMasterControl.Configure(true);
            // The archive search button is shown only when the combined event allows more than
            // zero competitors.
            searchArchive.Visible = DataTableCacheGet.CombinedEvent.MaxNumberCompetitors > 0;

            // Controls are reused across openings: the key at position pos goes to the control at
            // pos, and a new control is added only when the list is exactly one short. E.g. 3 keys
            // and 5 existing controls set the first three and give the last two a null key, which
            // hides them.
            EntryEventKey[] entryEventKeys = GetEntryEventKeys();
            for (int pos = 0; pos < entryEventKeys.Length; pos++)
            {
                if (entryEventControls.Count == pos)
                {
                    entryEventControls.Add(new EntryEventControl(this));
                }
                entryEventControls[pos].SetEntryEventKey(entryEventKeys[pos]);
            }
            for (int pos = entryEventKeys.Length; pos < entryEventControls.Count; pos++)
            {
                entryEventControls[pos].SetEntryEventKey(null);
            }
        }

        /// <summary>
        /// Lets the search control refresh its data after returning from a child view.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();

            searchControl.OpenViewFromChildShowData();
        }

        private EntryEventKey[] GetEntryEventKeys()
        {
            return EntryEventKey.GetKeys(DataTableCacheGet.CombinedEvent.Events);
        }

        /// <summary>
        /// Unlike OpenViewShowData, no controls are created here: more keys than controls means the
        /// events changed under the view, and ReloadEntryEventKey throws if the key at any position
        /// differs.
        /// </summary>
        private void ReloadData()
        {
            EntryEventKey[] entryEventKeys = GetEntryEventKeys();
            for (int pos = 0; pos < entryEventKeys.Length; pos++)
            {
                if (entryEventControls.Count == pos)
                {
                    throw new InvalidOperationException(EntryEventKeyChangedError);
                }
                entryEventControls[pos].ReloadEntryEventKey(entryEventKeys[pos]);
            }
            for (int pos = entryEventKeys.Length; pos < entryEventControls.Count; pos++)
            {
                entryEventControls[pos].ReloadEntryEventKey(null);
            }
        }

        /// <summary>
        /// Forwards the competitor representations and the removed competitor number, if any, to
        /// every control, active or not.
        /// </summary>
        private void ChangeCompetitors(string[] competitorRepresentations, int? previousCompetitorNoRemoved)
        {
            foreach (EntryEventControl ctrl in entryEventControls)
            {
                ctrl.SetCompetitors(competitorRepresentations, previousCompetitorNoRemoved);
            }
        }

        /// <summary>
        /// The master is saved before the event controls so they can work with it. PreSave runs on
        /// every active control before any Save so all SI-Card reassignments are applied first.
        /// Save returns an entry event only when it deleted an existing one, so the array holds the
        /// entry events deleted in this call.
        /// </summary>
        protected EntryEvent[] UpdateEntryMaster(DataTransaction transaction, Entry entryMaster)
        {
            List<EntryEvent> newEntryEvents = new List<EntryEvent>();

            entryMasterControl.Save(transaction, entryMaster);

            foreach (EntryEventControl ctrl in entryEventControls)
            {
                if (ctrl.Active)
                {
                    ctrl.PreSave(transaction, entryMaster);
                }
            }

            foreach (EntryEventControl ctrl in entryEventControls)
            {
                if (ctrl.Active)
                {
                    EntryEvent entryEvent = ctrl.Save(transaction, entryMaster);
                    if (entryEvent != null)
                    {
                        newEntryEvents.Add(entryEvent);
                    }
                }
            }

            return newEntryEvents.ToArray();
        }

        /// <summary>
        /// Builds one slot per competitor and fills each with the first number found for that
        /// competitor's first card, scanning active controls in order; e.g. if the first control
        /// has no card for competitor 0 and the second has 12345, slot 0 gets 12345. Later controls
        /// never overwrite a filled slot.
        /// </summary>
        private void SearchArchive()
        {
            int?[] previousCardNumbers = new int?[entryMasterControl.NumberCompetitors];

            foreach (EntryEventControl ctrl in entryEventControls)
            {
                if (ctrl.Active)
                {
                    for (int pos = 0; pos < previousCardNumbers.Length; pos++)
                    {
                        if (ctrl.GetCardNumber(pos, 0).HasValue && !previousCardNumbers[pos].HasValue)
                        {
                            previousCardNumbers[pos] = ctrl.GetCardNumber(pos, 0);
                        }
                    }
                }
            }

            searchControl.Search(entryMasterControl, previousCardNumbers, SearchFinished);
        }

        /// <summary>
        /// Writes each returned card number only into active controls whose first-card slot for
        /// that competitor is empty, so numbers already typed are kept.
        /// </summary>
        private void SearchFinished(int?[] cardNumbersOut)
        {
            foreach (EntryEventControl ctrl in entryEventControls)
            {
                if (ctrl.Active)
                {
                    for (int pos = 0; pos < cardNumbersOut.Length; pos++)
                    {
                        if (!ctrl.GetCardNumber(pos, 0).HasValue && cardNumbersOut[pos].HasValue)
                        {
                            ctrl.SetCardNumber(pos, 0, cardNumbersOut[pos].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hook called from ExitCard when a card number is entered on a control with no stored
        /// entry event; the base does nothing.
        /// </summary>
        protected virtual void ChangeCardNumber(EntryEventKey entryEventKeyChangedOn, int compPtr, int cardPtr, int cardNumber)
        {
        }

        /// <summary>
        /// One bordered panel per entry event key; a null key makes it inactive and hides its
        /// fields. It validates, asks questions, pre-saves and saves the entry event for its key.
        /// </summary>
        protected class EntryEventControl : LayoutPanel
        {
            /// <summary>
            /// Checks every active, ticked control and sets a validation error on each failing
            /// field rather than stopping at the first, returning false if any failed.
            /// </summary>
            public static bool Validate(AddModifyCombinedEventEntryViewBase<T> view, Entry existingEntryMaster)
            {
                bool valid = true;

                // Keys ticked so far, in control order; a later entry order is valid only when the
                // previous order was ticked earlier in this loop.
                List<EntryEventKey> gotEntries = new List<EntryEventKey>();

                foreach (EntryEventControl ctrl in view.entryEventControls)
                {
                    ModifyEntryEventSiCardsControl<T>.GetSiCardUsesHelperDelegate findSiCardUses = null;

                    if (ctrl.Active && ctrl.gotEntry.Value)
                    {
                        gotEntries.Add(ctrl.EntryEventKey);

                        // E.g. ticking entry order 2 of an event without order 1 flags the tick
                        // box; Contains relies on EntryEventKey equality.
                        if (ctrl.EntryEventKey.EntryOrder > 1)
                        {
                            EntryEventKey previous = new EntryEventKey(ctrl.EntryEventKey.Event, ctrl.EntryEventKey.EntryOrder - 1);
                            if (!gotEntries.Contains(previous))
                            {
                                ctrl.gotEntry.ValidationError = "Cannot have this entry because there is no entry for " + previous.Title + ".";
                                valid = false;
                            }
                        }

                        // A visible single card box is checked only when it has a value; otherwise
                        // the multi-card control validates each card through the helper lambda,
                        // which uses the existing entry event when one exists.
                        if (ctrl.cardSingle.Visible)
                        {
                            if (ctrl.cardSingle.Value.HasValue)
                            {
                                SiCardUsesHelper helper = ctrl.GetSiCardUsesHelper(existingEntryMaster, ctrl.cardSingle.Value.Value);
                                if (!String.IsNullOrEmpty(helper.Error))
                                {
                                    ctrl.cardSingle.ValidationError = helper.Error;
                                    valid = false;
                                }
                            }
                        }
                        else
                        {
                            findSiCardUses = cardNumber => ctrl.GetSiCardUsesHelper(existingEntryMaster, cardNumber);
                            if (!ctrl.cardsMultiple.Validate(findSiCardUses))
                            {
                                valid = false;
                            }
                        }

                        // Checked only when the start time box is enabled; the existing entry
                        // event, or null for a new master, goes along with the chosen class and
                        // time.
                        if (ctrl.startTime.Enabled && !EntryEvent.ValidateStartTimeUniqueCourse(ctrl.classObj.Value, ctrl.startTime.Value, ctrl.GetExistingEntryEvent(existingEntryMaster)))
                        {
                            ctrl.startTime.ValidationError = "This start time is already taken on that course.";
                            valid = false;
                        }

                        // The bib number control sets its own error; a validator for this
                        // control's event is built on each call.
                        if (!ctrl.bibNumber.Validate(new EntryEvent.BibNumberTypeValidatorEntryEvent(ctrl.entryEventKey.Event), ctrl.GetExistingEntryEvent(existingEntryMaster)))
                        {
                            valid = false;
                        }
                    }
                }

                return valid;
            }

            /// <summary>
            /// Fields are created in display order inside the panel; the class drop-down and its
            /// filter share a row. The blank row label is parented to the view, not this panel.
            /// </summary>
            public EntryEventControl(AddModifyCombinedEventEntryViewBase<T> view)
                : base(view, false)
            {
                this.view = view;

                Border = true;

                gotEntry = new CheckBox(this);
                gotEntry.ChangeDelegate = ChangeGotEntry;

                cardSingle = new TextBoxCardNumber(this);
                cardSingle.Label = "SI-Card";
                cardSingle.Required = false;
                // Leaving the single card box goes through ExitCard as competitor 0, card 0.
                cardSingle.ExitDelegate = ExitCardNumberSingle;

                LayoutPanel classRow = new LayoutPanel(this, true);
                classObj = new DropDownList<Class>(classRow);
                classObj.Label = "Class";
                classObj.Required = false;
                // A blank option is added and Required is false, so an entry may have no class.
                classObj.BlankMode = DropDownListBlankMode.AddBlankOption;
                classObj.GetData = GetClassData;

                classFilter = new CheckBox(classRow);
                classFilter.Text = "Show only Classes which match Gender/Date of Birth";
                classFilter.ChangeDelegate = ChangeClassFilter;

                // The bib number and non-competitive controls take callbacks that return null
                // while the control has no key.
                bibNumber = new BibNumberControl<T>(view, this, GetEntryEventBibNumberTypeConfig);

                startTime = new TextBoxTime(this);
                startTime.Label = "Start Time";
                startTime.Required = false;

                nonComp = new NonCompetitiveControl(this, GetEventNonCompetitiveControl);

                cardsMultiple = new ModifyEntryEventSiCardsControl<T>(this.view, this, ExitCard);

                blankRow = new Label(view);
            }

            /// <summary>
            /// The key itself must not change on reload; only the class list is fetched again and
            /// compared.
            /// </summary>
            public void ReloadEntryEventKey(EntryEventKey newEntryEventKey)
            {
                if (entryEventKey != newEntryEventKey)
                {
                    throw new InvalidOperationException(EntryEventKeyChangedError);
                }

                entryEventKey = newEntryEventKey;

                if (entryEventKey != null)
                {
                    // The old array is kept to compare element by element; e.g. the same count but
                    // a different class at index 2 still throws.
                    Class[] previousAllClasses = allClasses;
                    GetClasses();
                    if (allClasses.Length != previousAllClasses.Length)
                    {
                        throw new InvalidOperationException(ClassesChangedError);
                    }
                    for (int pos = 0; pos < allClasses.Length; pos++)
                    {
                        if (allClasses[pos] != previousAllClasses[pos])
                        {
                            throw new InvalidOperationException(ClassesChangedError);
                        }
                    }
                }
            }

            private void GetClasses()
            {
                // allClasses is null while there is no key.
                allClasses = entryEventKey != null ? Class.GetClassesForEventFast(entryEventKey.Event, Course.GetCoursesForEvent(entryEventKey.Event)) : null;
            }

            private Event GetEventNonCompetitiveControl()
            {
                if (entryEventKey == null)
                {
                    return null;
                }
                return entryEventKey.Event;
            }

            /// <summary>
            /// Ticking or unticking only changes which fields are enabled; no values are cleared.
            /// </summary>
            private void ChangeGotEntry()
            {
                if (entryEventKey != null)
                {
                    EnableControlsBasedOnEntry();
                }
            }

            private void ExitCardNumberSingle(TextBox tb)
            {
                ExitCard(0, 0, cardSingle.Value);
            }

            private void ExitCard(int compPtr, int cardPtr, int? cardNumber)
            {
                // The view hook fires only when no entry event is stored for this control and a
                // number was entered; a cleared box does nothing.
                if (entryStatus == EntryStatus.None && cardNumber.HasValue)
                {
                    view.ChangeCardNumber(entryEventKey, compPtr, cardPtr, cardNumber.Value);
                }
            }

            private void ChangeClassFilter()
            {
                RefreshClassList();
            }

            public EntryEventKey EntryEventKey
            {
                get { return entryEventKey; }
            }

            /// <summary>
            /// A control is active when it has a key; inactive controls are skipped by validation,
            /// pre-save, save and the archive search.
            /// </summary>
            public bool Active
            {
                get { return entryEventKey != null; }
            }

            /// <summary>
            /// GetClasses runs before the class filter's visibility test, which reads allClasses,
            /// and the short-circuit &amp;&amp; keeps null keys away from entryEventKey.Event. The
            /// multi-card control is disabled here and changed again only through
            /// EnableControlsBasedOnEntry.
            /// </summary>
            public void SetEntryEventKey(EntryEventKey entryEventKey)
            {
                this.entryEventKey = entryEventKey;

                cardsMultiple.SetEvent(entryEventKey != null ? entryEventKey.Event : null);
                cardsMultiple.Enabled = false;

                GetClasses();

                CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;

                bool active = entryEventKey != null;
                gotEntry.Visible = active;
                cardSingle.Visible = active && UseSingleSiCard(combinedEvent);
                if (entryEventKey != null)
                {
                    cardSingle.CardTypesAllowed = entryEventKey.Event.CardTypesAllowed;
                }
                classObj.Visible = active;
                classFilter.Visible = active && Class.CanCheckClassRequirements(combinedEvent) && Class.AnyClassesWithRequirements(allClasses);
                bibNumber.Configure();
                startTime.Visible = active && entryEventKey.Event.UseAllocatedStartTimes;
                nonComp.Configure();
                nonComp.Visible = active;
                blankRow.Visible = active;

                if (entryEventKey != null)
                {
                    gotEntry.Text = entryEventKey.Title;
                    EnableControlsBasedOnEntry();
                    // This runs after EnableControlsBasedOnEntry, so the start time's enabled
                    // state here follows UseAllocatedStartTimes rather than the tick box.
                    startTime.Enabled = entryEventKey.Event.UseAllocatedStartTimes;
                    startTime.TimeFormat = combinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

                    RefreshClassList();
                }
            }

            private BibNumberTypeConfig GetEntryEventBibNumberTypeConfig()
            {
                if (entryEventKey == null)
                {
                    return null;
                }
                return entryEventKey.Event.BibNumberTypeEntryEvent;
            }

            /// <summary>
            /// Derives entryStatus: None for no entry event, Entry for a stored one, Protected when
            /// its SI-Cards should be protected. With a null entry event only the tick box is
            /// cleared; the other fields keep what they showed.
            /// </summary>
            public void ShowData(Entry entryMaster, EntryEvent entryEvent)
            {
                entryStatus = EntryStatus.None;
                if (entryEvent != null)
                {
                    entryStatus = EntryStatus.Entry;

                    if (entryEvent.SiCardsShouldBeProtected)
                    {
                        entryStatus = EntryStatus.Protected;
                    }
                }

                // The multi-card control is loaded only in multi-card mode, even for a null entry
                // event.
                if (!cardSingle.Visible)
                {
                    cardsMultiple.SetEntry(entryMaster, entryEvent);
                }

                gotEntry.Value = entryEvent != null;

                if (entryEvent != null)
                {
                    cardSingle.Value = null;
                    if (cardSingle.Visible && entryEvent.SiCards.Length > 0)
                    {
                        cardSingle.Value = entryEvent.SiCards[0].CardNumber;
                    }

                    classObj.Value = null;
                    if (entryEvent.Class != null)
                    {
                        classObj.Value = entryEvent.Class;
                    }

                    bibNumber.Value = entryEvent.BibNumberAndColour;

                    startTime.Value = entryEvent.AllocatedStartTime;

                    nonComp.Value = entryEvent.Competitive;
                }

                // A protected entry cannot be unticked, and EnableControlsBasedOnEntry locks its
                // fields too.
                gotEntry.Enabled = entryStatus != EntryStatus.Protected;

                EnableControlsBasedOnEntry();
            }

            /// <summary>
            /// Keeps the current class only if it is still among the refreshed, possibly filtered,
            /// options; otherwise the drop-down keeps whatever RefreshData leaves.
            /// </summary>
            private void RefreshClassList()
            {
                Class previousValue = classObj.Value;
                classObj.RefreshData();
                if (previousValue != null && Array.Exists(classObj.Data, findPreviousValue => findPreviousValue.Data == previousValue))
                {
                    classObj.Value = previousValue;
                }
            }

            /// <summary>
            /// With the filter off every class is listed; with it on, a class is listed only when
            /// its requirements are met by the category and gender/date-of-birth values currently
            /// in the master control.
            /// </summary>
            private DropDownList<Class>.DropDownListData[] GetClassData()
            {
                List<DropDownList<Class>.DropDownListData> ret = new List<DropDownList<Class>.DropDownListData>();
                foreach (Class cls in allClasses)
                {
                    if (!classFilter.Value || cls.RequirementsMet(Entry.GetCompetitorGenderDOBs(cls.Event.CombinedEvent, view.entryMasterControl.GetCategory(), view.entryMasterControl.GetGenderDateOfBirths())))
                    {
                        ret.Add(new DropDownList<Class>.DropDownListData(cls.Name, cls));
                    }
                }
                return ret.ToArray();
            }

            /// <summary>
            /// Fields are editable only when the event is ticked and the entry is not protected.
            /// </summary>
            private void EnableControlsBasedOnEntry()
            {
                bool enabled = GotEntry() && entryStatus != EntryStatus.Protected;
                cardSingle.Enabled = enabled;
                cardsMultiple.Enabled = enabled;
                classObj.Enabled = enabled;
                bibNumber.Enabled = enabled;
                startTime.Enabled = enabled;
                nonComp.Enabled = enabled;
            }

            /// <summary>
            /// Competitor changes reach only the multi-card control; the filtered class list is
            /// rebuilt because gender or date of birth may have changed.
            /// </summary>
            public void SetCompetitors(string[] compRepresentations, int? previousCompetitorNoRemoved)
            {
                if (!cardSingle.Visible)
                {
                    cardsMultiple.SetCompetitors(compRepresentations, previousCompetitorNoRemoved);
                    EnableControlsBasedOnEntry();
                }
                if (classFilter.Value)
                {
                    RefreshClassList();
                }
            }

            /// <summary>
            /// Position 0,0 maps to the single card box when it is shown; every other position, and
            /// all positions in multi-card mode, go to the multi-card control.
            /// </summary>
            public int? GetCardNumber(int compPtr, int cardPtr)
            {
                if (cardSingle.Visible && compPtr == 0 && cardPtr == 0)
                {
                    return cardSingle.Value;
                }
                return cardsMultiple.GetCardNumber(compPtr, cardPtr);
            }

            public void SetCardNumber(int compPtr, int cardPtr, int cardNumber)
            {
                if (cardSingle.Visible && compPtr == 0 && cardPtr == 0)
                {
                    cardSingle.Value = cardNumber;
                    return;
                }
                cardsMultiple.SetCardNumber(compPtr, cardPtr, cardNumber);
            }

            /// <summary>
            /// Returns null for a new master; otherwise looks up this key's entry event on the
            /// master, which may also be null.
            /// </summary>
            private EntryEvent GetExistingEntryEvent(Entry existingEntryMaster)
            {
                if (existingEntryMaster == null)
                {
                    return null;
                }
                return EntryEvent.GetForEntryMaster(existingEntryMaster, entryEventKey);
            }

            /// <summary>
            /// With a stored entry event the helper works on it; otherwise it works from the
            /// master, event and entry order of this key.
            /// </summary>
            private SiCardUsesHelper GetSiCardUsesHelper(Entry entryMaster, int cardNumber)
            {
                EntryEvent entryEventExisting = GetExistingEntryEvent(entryMaster);

                if (entryEventExisting != null)
                {
                    return new SiCardUsesHelper(entryEventExisting, cardNumber, false, false);
                }
                return new SiCardUsesHelper(entryMaster, entryEventKey.Event, entryEventKey.EntryOrder, cardNumber);
            }

            /// <summary>
            /// Cards the save would keep: none when unticked, the single box's proposed numbers in
            /// single mode, or every visible non-null number in multi-card mode.
            /// </summary>
            private int[] CardNumbersToSave
            {
                get {
                    if (!GotEntry())
                    {
                        return new int[0];
                    }
                    else if (cardSingle.Visible)
                    {
                        return ModifyEntryEventSiCardsControl<T>.CardNumbersProposedFromSingle(cardSingle);
                    }
                    else
                    {
                        return cardsMultiple.AllVisibleNonNullCards;
                    }
                }
            }

            /// <summary>
            /// Collects confirmation questions: cards being removed from the stored entry event,
            /// each card that could be reassigned from another use, unmet class gender/age
            /// requirements, and any competitive value other than UInt16.MaxValue. Class
            /// requirements are checked only when the combined event supports such checks.
            /// </summary>
            public MultipleQuestion[] SaveQuestions(Entry existingEntryMaster)
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>();

                questions.AddRange(ModifyEntryEventSiCardsControl<T>.SiCardsBeingRemovedQuestions(GetExistingEntryEvent(existingEntryMaster), CardNumbersToSave));

                foreach (int cardNumber in CardNumbersToSave)
                {
                    SiCardUsesHelper siCardUse = GetSiCardUsesHelper(existingEntryMaster, cardNumber);
                    if (siCardUse.GotSiCardCouldBeReassigned)
                    {
                        questions.Add(new MultipleQuestion(siCardUse.ReassignSiCardQuestion, true, null, null));
                    }
                }

                if (classObj.Value != null && Class.CanCheckClassRequirements(entryEventKey.Event.CombinedEvent))
                {
                    if (!classObj.Value.RequirementsMet(Entry.GetCompetitorGenderDOBs(entryEventKey.Event.CombinedEvent, view.entryMasterControl.GetCategory(), view.entryMasterControl.GetGenderDateOfBirths())))
                    {
                        questions.Add(new MultipleQuestion(classObj.Value.Name + " on " + entryEventKey.Event.Name + " has Gender and/or Age requirements which are not met with this entry. Save anyway?", true, null, null));
                    }
                }

                if (nonComp.Value != UInt16.MaxValue)
                {
                    questions.Add(new MultipleQuestion("Are you sure you want to mark as non-competitve on " + entryEventKey.Event.Name + "?", true, null, null));
                }

                return questions.ToArray();
            }

            /// <summary>
            /// Reassigns, inside the same transaction, each card that could be reassigned;
            /// protected entries are left alone.
            /// </summary>
            public void PreSave(DataTransaction transaction, Entry entryMasterToUpdate)
            {
                if (entryStatus != EntryStatus.Protected)
                {
                    foreach (int cardNumber in CardNumbersToSave)
                    {
                        SiCardUsesHelper siCardUse = GetSiCardUsesHelper(entryMasterToUpdate, cardNumber);
                        if (siCardUse.GotSiCardCouldBeReassigned)
                        {
                            siCardUse.ReassignSiCards(transaction);
                        }
                    }
                }
            }

            /// <summary>
            /// Does nothing for protected entries. When unticked, a stored unprotected entry event
            /// is deleted along with its cards, its downloads and punches are reassigned, and it is
            /// returned; when ticked, the entry event is found or created, updated and saved, and
            /// null is returned.
            /// </summary>
            public EntryEvent Save(DataTransaction transaction, Entry entryMasterToUpdate)
            {
                EntryEvent newEntryEvent = null;

                if (entryStatus != EntryStatus.Protected)
                {
                    if (!GotEntry())
                    {
                        if (!entryMasterToUpdate.IsNewRecord)
                        {
                            EntryEvent entryEventExisting = EntryEvent.GetForEntryMaster(entryMasterToUpdate, entryEventKey);
                            if (entryEventExisting != null && !entryEventExisting.SiCardsShouldBeProtected)
                            {
                                entryEventExisting.DeleteAndSiCardsAndReassignDownloadsAndPunches(transaction);
                                newEntryEvent = entryEventExisting;
                            }
                        }
                    }
                    else
                    {
                        EntryEvent entryEvent = null;
                        if (!entryMasterToUpdate.IsNewRecord)
                        {
                            entryEvent = EntryEvent.GetForEntryMaster(entryMasterToUpdate, entryEventKey);
                        }

                        if (entryEvent == null)
                        {
                            entryEvent = new EntryEvent(entryMasterToUpdate, entryEventKey);
                        }

                        entryEvent.Competitive = nonComp.Value;

                        entryEvent.BibNumberAndColour = bibNumber.Value;

                        // In single mode a stored first card is deleted when the box was cleared
                        // or changed; e.g. stored 100 and box 200 deletes 100. SiCards is read
                        // again afterwards, so a card for 200 is created only when the array is
                        // then empty.
                        if (cardSingle.Visible)
                        {
                            if (entryEvent.SiCards.Length > 0)
                            {
                                if (cardSingle.Value == null || entryEvent.SiCards[0].CardNumber != cardSingle.Value)
                                {
                                    entryEvent.SiCards[0].DeleteAndReassignDownloadsAndPunches(transaction, false);
                                }
                            }

                            if (entryEvent.SiCards.Length == 0)
                            {
                                if (cardSingle.Value != null)
                                {
                                    SiCard siCard = new SiCard(entryEvent, cardSingle.Value.Value);
                                    // With specific-competitor allocation the new card is tied to
                                    // the entry's first competitor.
                                    if (entryEventKey.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                                    {
                                        siCard.Competitor = entryEvent.Entry.Competitors[0];
                                    }
                                }
                            }
                        }
                        else
                        {
                            cardsMultiple.Save(transaction, entryEvent);
                        }

                        entryEvent.Class = classObj.Value;

                        entryEvent.AllocatedStartTime = startTime.Value;

                        // The entry event is saved before its cards; IsNewRecord is read before
                        // each card's Save so only newly added cards search for matching
                        // downloads.
                        entryEvent.Save(transaction, false, false);
                        foreach (SiCard siCard in entryEvent.SiCards)
                        {
                            bool isNew = siCard.IsNewRecord;
                            siCard.Save(transaction, false, false);
                            if (isNew)
                            {
                                siCard.FindDownloads(transaction);
                            }
                        }
                    }
                }

                return newEntryEvent;
            }

            public bool GotEntry()
            {
                return gotEntry.Value;
            }

            private class ClassSelectionHelper
            {
            }
            
            /// <summary>
            /// None: no stored entry event, so ExitCard may call the view hook; Entry: one is
            /// stored; Protected: its SI-Cards should be protected, which blocks edits, PreSave and
            /// Save.
            /// </summary>
            private enum EntryStatus
            {
                None,
                Entry,
                Protected,
            }

            AddModifyCombinedEventEntryViewBase<T> view;
            Class[] allClasses { get; set; }
            EntryStatus entryStatus = EntryStatus.None;
            CheckBox gotEntry { get; set; }
            TextBoxCardNumber cardSingle { get; set; }
            DropDownList<Class> classObj { get; set; }
            CheckBox classFilter { get; set; }
            BibNumberControl<T> bibNumber { get; set; }
            TextBoxTime startTime { get; set; }
            NonCompetitiveControl nonComp { get; set; }
            ModifyEntryEventSiCardsControl<T> cardsMultiple { get; set; }
            Label blankRow { get; set; }
            /// <summary>
            /// Null while the control is inactive.
            /// </summary>
            EntryEventKey entryEventKey { get; set; }
        }

        AddModifyEntryMasterSearchControl<T> searchControl;
        protected AddModifyEntryMasterControl<T> entryMasterControl;
        Button searchArchive;
        /// <summary>
        /// Each index matches the position of a key from EntryEventKey.GetKeys; controls beyond the
        /// current key count keep a null key.
        /// </summary>
        protected List<EntryEventControl> entryEventControls;
    }
}
