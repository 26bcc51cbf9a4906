/*
 * Provides the shared data-entry view for adding or editing one competitor entry in the current
 * event: card numbers, class, bib and relay number, start-time fields, manual disqualification,
 * non-competitive status, and save, skip and archive-search buttons. DelayedBuild creates the
 * controls once, OpenViewShowData configures them for the current event each time the view opens,
 * and ShowData fills them from an existing entry and entry event, or sets up a new one when those
 * are null. Subclasses plug in through BuildCardRowControls, BuildCourseDropDown,
 * BuildExtraControls, GetCourseSelected and ChangeClass. Card handling switches on
 * cardSingle.Visible: either one card box or the multi-card control supplies the numbers. Saving
 * is split into ExtraValidation, GetSaveQuestions, ReassignSiCards and UpdateEntryEvent, while the
 * buttons here only raise WinAction.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.GPS;

namespace GaldaVio.SiTiming
{
    public abstract class EntryViewBase<T> : WinBase.View<SiTiming, SiTimingDatabase, T>
        where T : DataTableCacheGetEvent
    {
        #region Member data...
        /// <summary>
        /// Created in the constructor rather than DelayedBuild, so it exists before the other
        /// controls; SearchArchive and OpenViewFromChildShowData both go through it.
        /// </summary>
        private AddModifyEntryMasterSearchControl<T> searchControl;
        protected CourseClassSelectionHelper<T> courseClassSelectionHelper;
        /// <summary>
        /// Holds the result of BuildCourseDropDown; when true the class list is narrowed to the
        /// course from GetCourseSelected, and the "Course" wording is never used.
        /// </summary>
        private bool gotCourseDropDown;
        /// <summary>
        /// True only while SaveAndForceValidResult's save action runs; UpdateEntryEvent reads it to
        /// set ForceValidResult on every card it saves.
        /// </summary>
        private bool forceValidResultNextSave;
        /// <summary>
        /// Always built; its Visible flag picks between the single-card path and the cardsMultiple
        /// path in display, search, validation and save.
        /// </summary>
        protected TextBoxCardNumber cardSingle;
        private Label combinedEventDetails;
        protected AddModifyEntryMasterControl<T> entryMasterControl;
        private Label eventDetails;
        protected ModifyEntryEventSiCardsControl<T> cardsMultiple;
        private BibNumberControl<T> bibNumberEntryEvent;
        private TextBoxStatus relayNumber;
        protected DropDownList<Class> classObj;
        private CheckBox classFilter;
        private DropDownList<StartTimePreference?> startTimePref;
        private CheckBox seeded;
        private TextBoxTime startTime;
        private CheckBox _objDisqManual;
        /// <summary>
        /// Its Value is copied to EntryEvent.Competitive on save and checked in GetSaveQuestions.
        /// </summary>
        private NonCompetitiveControl _objNonComp;
        private Button saveButtonAtBottom;
        private Button saveAndForceValidResult;
        /// <summary>
        /// Protected and hidden at build time; UpAllowed returns true only while it is hidden.
        /// </summary>
        protected Button skip;
        private Button searchArchive;
        /// <summary>
        /// Red title label that shows the archive message for the card numbers currently entered,
        /// refreshed by DisplayCardStatus.
        /// </summary>
        private DataLabel _objECardStatus;
        #endregion Member data...

        #region Constructor and building...
        /// <summary>
        /// Builds only the archive search control; all other controls wait for DelayedBuild.
        /// </summary>
        public EntryViewBase(SiTiming application, WinBase.View parentView)
            : base(application, parentView, false)
        {
            searchControl = new AddModifyEntryMasterSearchControl<T>(this);
        }

        /// <summary>
        /// Builds every control once; the virtual hooks add subclass controls at fixed points:
        /// beside the card box, before the class row, and on the button row.
        /// </summary>
        protected override void DelayedBuild()
        {
            // Created first because GetClassData and OpenViewShowData read its AllClasses.
            courseClassSelectionHelper = new CourseClassSelectionHelper<T>(this);

            LayoutPanel cardRow = new LayoutPanel(this, true);
            // Always create cardSingle (but maybe don't show it)
            cardSingle = new TextBoxCardNumber(cardRow);
            cardSingle.Label = "SI-Card";
            cardSingle.Required = false;
            BuildCardRowControls(cardRow);

            combinedEventDetails = new Label(this);
            combinedEventDetails.SetFont(Label.FontType.Title);
            combinedEventDetails.Text = "Combined Event Details:";

            // ChangeCompetitors is handed over as a callback so that changes to the competitor
            // list can update card rows and the class filter.
            entryMasterControl = new AddModifyEntryMasterControl<T>(this, this, ChangeCompetitors);

            eventDetails = new Label(this);
            eventDetails.SetFont(Label.FontType.Title);

            cardsMultiple = new ModifyEntryEventSiCardsControl<T>(this, this, null);

            bibNumberEntryEvent = new BibNumberControl<T>(this, this, GetBibNumberTypeConfig);

            relayNumber = new TextBoxStatus(this);

            // Called before the class row is built, so any course control a subclass adds comes
            // ahead of the class drop-down; the returned flag drives class filtering.
            gotCourseDropDown = BuildCourseDropDown();

            LayoutPanel classRow = new LayoutPanel(this, true);

            classObj = new DropDownList<Class>(classRow);
            // The blank option lets the class be left unset; whether that is allowed is decided
            // later in ShowData through Required.
            classObj.BlankMode = DropDownListBlankMode.AddBlankOption;
            classObj.ChangeDelegate = ChangeClass;
            // The drop-down takes its items from GetClassData, which applies the requirements and
            // course filters.
            classObj.GetData = GetClassData;

            classFilter = new CheckBox(classRow);
            classFilter.ChangeDelegate = ChangeClassFilter;

            startTimePref = new DropDownList<StartTimePreference?>(this);
            startTimePref.Label = "Start Preference";
            startTimePref.Required = false;
            startTimePref.SetDataDirect(new StartTimePreference?[] {
                StartTimePreference.Any, 
                StartTimePreference.VeryEarly,
                StartTimePreference.Early,
                StartTimePreference.Middle, 
                StartTimePreference.Late, 
                StartTimePreference.VeryLate });

            seeded = new CheckBox(this);
            seeded.Text = "Seeded";

            startTime = new TextBoxTime(this);
            startTime.Label = "Start Time";
            startTime.Required = false;

            _objDisqManual = new CheckBox(this);
            _objDisqManual.Text = "Manually Disqualify?";

            // The non-competitive control sits in its own row and reads the current event on
            // demand through GetEventNonCompetitiveControl.
            _objNonComp = new NonCompetitiveControl(new LayoutPanel(this, true), GetEventNonCompetitiveControl);

            LayoutPanel buttonsRow = new LayoutPanel(this, true);

            saveButtonAtBottom = new Button(buttonsRow);
            saveButtonAtBottom.SetImage("Save.gif");
            saveButtonAtBottom.ClickDelegate = SaveFromButton;

            saveAndForceValidResult = new Button(buttonsRow);
            saveAndForceValidResult.ClickDelegate = SaveAndForceValidResult;
            // Stays hidden until ShowData decides whether forcing a valid result applies to the
            // entry being edited.
            saveAndForceValidResult.Visible = false;

            skip = new Button(buttonsRow);
            skip.ClickDelegate = Skip;
            skip.Visible = false;

            searchArchive = new Button(buttonsRow);
            searchArchive.Text = "Find in Archive";
            searchArchive.SetImage("Find.gif");
            searchArchive.ClickDelegate = SearchArchive;

            BuildExtraControls(buttonsRow);

            _objECardStatus = new DataLabel(this);
            _objECardStatus.SetFont(Label.FontType.Title, Color.Red);
        }
        #endregion Constructor and building...

        #region Open the view...
        /// <summary>
        /// Re-applies event-dependent settings on every open. Courses are fetched before
        /// classFilter visibility and the class list are worked out, because both read AllClasses.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event evt = DataTableCacheGet.Event;

            entryMasterControl.Configure(true);

            courseClassSelectionHelper.GetCourses();

            // Combined Event Details:
            combinedEventDetails.Visible = !evt.IsSingleEventAndSingleCoursePerEntry;
            // Details:
            eventDetails.Visible = !evt.IsSingleEventAndSingleCoursePerEntry;

            cardsMultiple.SetEvent(evt);
            // Decides the card mode for the whole view; every card-related method below branches
            // on this visibility.
            cardSingle.Visible = AddModifyCombinedEventEntryViewBase<T>.UseSingleSiCardOnEntryView(evt);
            cardSingle.CardTypesAllowed = evt.CardTypesAllowed;

            // The filter checkbox appears only when the class drop-down is visible, the combined
            // event supports requirement checks, and at least one class has requirements.
            classFilter.Visible = classObj.Visible && SiTimingBase.Class.CanCheckClassRequirements(evt.CombinedEvent) &&
                SiTimingBase.Class.AnyClassesWithRequirements(courseClassSelectionHelper.AllClasses);

            // Allocated start times switch start preference, seeded and start time both visible
            // and enabled together; without them all three stay hidden.
            startTimePref.Visible = startTimePref.Enabled = evt.UseAllocatedStartTimes;
            seeded.Visible = seeded.Enabled = evt.UseAllocatedStartTimes;

            bibNumberEntryEvent.Configure();

            relayNumber.Visible = evt.IsRelay;
            relayNumber.Label = EntryEvent.BibNumberTypeLabel(evt, false);

            startTime.Visible = evt.UseAllocatedStartTimes;
            startTime.Enabled = startTime.Visible;
            startTime.TimeFormat = evt.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

            _objNonComp.Configure();
            // Non-competitive marking is hidden and disabled for relay events.
            _objNonComp.Visible = _objNonComp.Enabled = !evt.IsRelay;

            string textClass = "Class";
            string textClasses = "Classes";

            // When there is no course drop-down and none of the classes is a true class, the
            // drop-down really lists courses, so the label becomes "Course" and the filter text
            // reads "Show only Courses which match Gender/Date of Birth".
            if (!gotCourseDropDown && !Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses))
            {
                textClass = "Course";
                textClasses = "Courses";
            }

            classObj.Label = textClass;
            classFilter.Text = "Show only " + textClasses + " which match Gender/Date of Birth";

            // Runs after labels and filter visibility are set so the list matches the current
            // event.
            RefreshClassList();

            // A MaxNumberCompetitors of 0 hides the archive search; any positive value shows it.
            searchArchive.Visible = evt.CombinedEvent.MaxNumberCompetitors > 0;
        }

        /// <summary>
        /// On return from a child view, the search control refreshes its own state as well.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            searchControl.OpenViewFromChildShowData();
        }
        #endregion Open the view...

        #region Abstract, override and virtual methods...
        /// <summary>
        /// Default adds nothing beside the card box.
        /// </summary>
        protected virtual void BuildCardRowControls(LayoutPanel cardRow)
        {
        }

        /// <summary>
        /// Default reports no course drop-down, so classes are not filtered by course and
        /// GetCourseSelected is never consulted.
        /// </summary>
        protected virtual bool BuildCourseDropDown()
        {
            return false;
        }

        /// <summary>
        /// Default adds nothing to the button row; AborterControl.BuildExtraControls fits this
        /// hook.
        /// </summary>
        protected virtual void BuildExtraControls(LayoutPanel buttonsRow)
        {
        }
        #endregion Abstract, override and virtual methods...

        #region Controls and events...
        #region Bib number...
        /// <summary>
        /// Read on demand so the bib control always uses the current event's bib type
        /// configuration.
        /// </summary>
        private SiTimingBase.BibNumberTypeConfig.BibNumberTypeConfig GetBibNumberTypeConfig()
        {
            return DataTableCacheGet.Event.BibNumberTypeEntryEvent;
        }
        #endregion Bib number...

        #region Non-competitive...
        private Event GetEventNonCompetitiveControl()
        {
            return DataTableCacheGet.Event;
        }
        #endregion Non-competitive...
        #endregion Controls and events...

        #region Data and refresh...
        /// <summary>
        /// Fills the controls from an existing entry master and entry event, either of which may be
        /// null for a new entry, then works out save-button texts and visibility.
        /// </summary>
        protected void ShowData(Entry existingEntryMaster, EntryEvent existingEntryEvent)
        {
            bool disableForEntryMaster = false;
            bool additionalNotification = false;

            // The entry-level part is locked only when cards are not allocated per entry and the
            // combined event has several events or courses; in that case a notification is also
            // raised when cards are not tied to a specific competitor.
            if (existingEntryMaster != null)
            {
                if (!DataTableCacheGet.Event.CombinedEvent.CardAllocation.PerEntry)
                {
                    if (!DataTableCacheGet.Event.IsSingleEventAndSingleCoursePerEntry)
                    {
                        if (!DataTableCacheGet.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                        {
                            additionalNotification = true;
                        }

                        // Disabling events...
                        foreach (Event evt in DataTableCacheGet.Event.CombinedEvent.Events)
                        {
                            foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(existingEntryMaster, evt))
                            {
                                EntryEvent ee;

                                if (entryEvent == existingEntryEvent)
                                {
                                    ee = existingEntryEvent;
                                }
                                else
                                {
                                    ee = entryEvent;
                                }

                                // Only results recorded against a different event of the combined
                                // event lock the entry; for example, editing day 2 while the same
                                // entry has results on day 1 disables it and adds the
                                // notification.
                                if (ee.GotResultData)
                                {
                                    if (DataTableCacheGet.Event != ee.Event)
                                    {
                                        disableForEntryMaster = true;
                                        additionalNotification = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            entryMasterControl.RefreshData(existingEntryMaster, disableForEntryMaster, additionalNotification);

            // In multi-card mode the control loads all cards; in single mode only the first stored
            // card is shown.
            if (!cardSingle.Visible)
            {
                cardsMultiple.SetEntry(existingEntryMaster, existingEntryEvent);
            }
            else
            {
                if (existingEntryEvent != null && existingEntryEvent.SiCards.Length > 0)
                {
                    cardSingle.Value = existingEntryEvent.SiCards[0].CardNumber;
                }
            }

            DisplayCardStatus();

            // The heading uses the event name for a new entry, or the entry event key title for an
            // existing one; an event named "Sprint" gives "Sprint Details:".
            eventDetails.Text = (existingEntryEvent == null ? DataTableCacheGet.Event.Name : existingEntryEvent.EntryEventKey.Title) + " Details:";

            // For a new entry these fields are not written here, so they keep their current
            // contents.
            if (existingEntryEvent != null)
            {
                if (existingEntryEvent.Class != null)
                {
                    classObj.Value = existingEntryEvent.Class;
                }

                bibNumberEntryEvent.Value = existingEntryEvent.BibNumberAndColour;
                Application.TextBoxStatusDisplayBibNumber(relayNumber, existingEntryEvent.BibNumberForDisplay(false));

                startTimePref.Value = existingEntryEvent.StartTimePref;
                seeded.Value = existingEntryEvent.Seeded;
                startTime.Value = existingEntryEvent.AllocatedStartTime;
                _objDisqManual.Value = existingEntryEvent.DisqManual;
                _objNonComp.Value = existingEntryEvent.Competitive;
            }

            // Because && binds tighter than ||, the class is required when the existing entry
            // event can calculate a result, or whenever the event does not auto-match courses on
            // download; a new entry with auto-matching leaves it optional.
            classObj.Required = existingEntryEvent != null && existingEntryEvent.CanCalcResult(false) ||
            !DataTableCacheGet.Event.AutoDownloadCourseMatch;

            string saveText = (existingEntryEvent == null ? "Save New Entry" : "Save Entry Changes");

            saveButtonAtBottom.Text = saveText;
            saveAndForceValidResult.Text = saveText + " + Force Valid Result";
            // Shown only when the event allows forcing and the existing entry event can calculate
            // a result; ConfigureForceValidResult then enables it only once a class is chosen.
            saveAndForceValidResult.Visible = DataTableCacheGet.Event.EnableForceValidResult && existingEntryEvent != null && existingEntryEvent.CanCalcResult(false);
            ConfigureForceValidResult();
            skip.Text = (existingEntryEvent == null ? "Don't Create Entry" : "Don't Save Entry Changes");
        }

        /// <summary>
        /// Called by entryMasterControl when competitors change. Multi-card rows follow the new
        /// competitor list, and the class list is rebuilt only when filtering is on, since only the
        /// filter depends on genders and dates of birth.
        /// </summary>
        private void ChangeCompetitors(string[] competitorRepresentations, int? previousCompetitorNoRemoved)
        {
            if (!cardSingle.Visible)
            {
                cardsMultiple.SetCompetitors(competitorRepresentations, previousCompetitorNoRemoved);
            }

            if (classFilter.Value)
            {
                RefreshClassList();
            }
        }

        /// <summary>
        /// Rebuilds the class list and keeps the previous choice if that same class object is still
        /// listed. With a course drop-down, a selected course whose list holds exactly one class
        /// not flagged for printing gets that class picked automatically.
        /// </summary>
        protected void RefreshClassList()
        {
            Class currentValue = classObj.Value;

            classObj.RefreshData();

            Class newValue = null;

            if (currentValue != null && Array.Exists<DropDownList<Class>.DropDownListData>(classObj.Data, findClass => findClass.Data == currentValue))
            {
                newValue = currentValue;
            }

            if (gotCourseDropDown)
            {
                Course courseSelected = GetCourseSelected();

                if (courseSelected != null && classObj.Data.Length == 1 && !classObj.Data[0].Data.ShouldPrintClassName)
                {
                    newValue = classObj.Data[0].Data;
                }
            }

            if (newValue != null)
            {
                classObj.Value = newValue;
            }
        }

        /// <summary>
        /// Builds drop-down items from AllClasses, keeping a class only when the filter is off or
        /// its gender and age requirements are met, and, with a course drop-down, only when its
        /// course is the selected one; for example, with filtering on, a class whose requirements
        /// the entered competitors do not meet is left out.
        /// </summary>
        private DropDownList<Class>.DropDownListData[] GetClassData()
        {
            List<DropDownList<Class>.DropDownListData> data = new List<DropDownList<Class>.DropDownListData>();

            foreach (Class find in courseClassSelectionHelper.AllClasses)
            {
                if ((!classFilter.Value) || (find.RequirementsMet(Entry.GetCompetitorGenderDOBs(find.Event.CombinedEvent, entryMasterControl.GetCategory(), entryMasterControl.GetGenderDateOfBirths()))))
                {
                    if (!gotCourseDropDown || (find.Course == GetCourseSelected()))
                    {
                        data.Add(new DropDownList<Class>.DropDownListData(find.Name, find));
                    }
                }
            }

            return data.ToArray();
        }
        #endregion Data and refresh...

        #region Archive...
        /// <summary>
        /// Builds one card slot per competitor: slot 0 comes from the single card box when it is
        /// visible, and every other slot reads the first card of competitor i from cardsMultiple.
        /// </summary>
        protected void SearchArchive()
        {
            int?[] cardNumbers = new int?[entryMasterControl.NumberCompetitors];

            for (int i = 0; i < cardNumbers.Length; i++)
            {
                if (cardSingle.Visible && i == 0)
                {
                    cardNumbers[i] = cardSingle.Value;
                }
                else
                {
                    cardNumbers[i] = cardsMultiple.GetCardNumber(i, 0);
                }
            }

            searchControl.Search(entryMasterControl, cardNumbers, SearchFinished);
        }

        /// <summary>
        /// Copies search results only into slots that are still empty, so typed card numbers are
        /// never overwritten; for example, results [123, null] with an empty card box set the box
        /// to 123 and leave competitor 2 unchanged.
        /// </summary>
        private void SearchFinished(int?[] cardNumbersOut)
        {
            for (int i = 0; i < cardNumbersOut.Length; i++)
            {
                if (cardNumbersOut[i].HasValue)
                {
                    if (cardSingle.Visible && i == 0)
                    {
                        int? cardNumber = cardSingle.Value;
                        if (!cardNumber.HasValue)
                        {
                           cardSingle.Value = (int)cardNumbersOut[i];
                        }
                    }
                    else
                    {
                        int? cardNumber = cardsMultiple.GetCardNumber(i, 0);

                        if (!cardNumber.HasValue)
                        {
                            cardsMultiple.SetCardNumber(i, 0, (int)cardNumbersOut[i]);
                        }
                    }
                }
            }

            DisplayCardStatus();
        }
        #endregion Archive...

        #region SI-card status...
        /// <summary>
        /// Gathers the entered card numbers for the active card mode, skipping blanks, and shows
        /// the archive message for them.
        /// </summary>
        protected void DisplayCardStatus()
        {
            List<int> cardNumbers = new List<int>();

            if (cardSingle.Visible)
            {
                if (cardSingle.Value.HasValue)
                {
                    cardNumbers.Add((int)cardSingle.Value);
                }
            }
            else
            {
                cardNumbers.AddRange(cardsMultiple.AllVisibleNonNullCards);
            }

            _objECardStatus.Text = CardArchiveMessage.GetMessage(DataTableCacheGet.Event, cardNumbers.ToArray()).Message;
        }
        #endregion SI-card status...

        #region Save...
        private void SaveFromButton()
        {
            Application.DoAction(WinAction.Save);
        }

        /// <summary>
        /// The finally block resets the flag even if saving throws, so only this one save forces
        /// valid results.
        /// </summary>
        private void SaveAndForceValidResult()
        {
            try
            {
                forceValidResultNextSave = true;
                Application.DoAction(WinAction.Save);
            }
            finally
            {
                forceValidResultNextSave = false;
            }
        }

        /// <summary>
        /// An existing entry event checks the card against itself; without one, the entry master
        /// and the current event are used instead.
        /// </summary>
        private SiCardUsesHelper GetSiCardUsesHelper(Entry entryMaster, EntryEvent entryEvent, int cardNumber)
        {
            if (entryEvent != null)
            {
                return new SiCardUsesHelper(entryEvent, cardNumber);
            }
            else
            {
                return new SiCardUsesHelper(entryMaster, DataTableCacheGet.Event, 1, cardNumber);
            }
        }

        /// <summary>
        /// Recomputed on every read from the visible card control, so repeated reads during one
        /// save see the same numbers only while the controls are unchanged.
        /// </summary>
        private int[] CardNumbersToSave
        {
            get
            {
                if (cardSingle.Visible)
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
        /// Runs every check instead of stopping at the first failure, so all validation errors are
        /// shown at once; returns false if any check failed.
        /// </summary>
        protected bool ExtraValidation(Entry existingEntryMaster, EntryEvent existingEntryEvent)
        {
            bool validatedOk = true;

            if (!entryMasterControl.Validate(existingEntryMaster))
            {
                validatedOk = false;
            }

            // The start-time uniqueness check runs only when the event allocates start times.
            if (DataTableCacheGet.Event.UseAllocatedStartTimes)
            {
                if (!EntryEvent.ValidateStartTimeUniqueCourse(classObj.Value, startTime.Value, existingEntryEvent))
                {
                    startTime.ValidationError = "This start time is already taken on this course.";
                    validatedOk = false;
                }
            }

            if (cardSingle.Visible)
            {
                // An empty card box passes; a non-empty Error string from the card-use helper
                // fails validation and is shown on the box.
                if (cardSingle.Value != null)
                {
                    SiCardUsesHelper siCardUses = GetSiCardUsesHelper(existingEntryMaster, existingEntryEvent, (int)cardSingle.Value);

                    if (siCardUses.Error != null && siCardUses.Error.Length > 0)
                    {
                        cardSingle.ValidationError = siCardUses.Error;
                        validatedOk = false;
                    }
                }
            }
            else
            {
                // Passes a factory so that each card in the multi-card control is checked against
                // the same entry master and entry event.
                if (!cardsMultiple.Validate(cardNo => GetSiCardUsesHelper(existingEntryMaster, existingEntryEvent, cardNo)))
                {
                    validatedOk = false;
                }
            }

            if (!bibNumberEntryEvent.Validate(new EntryEvent.BibNumberTypeValidatorEntryEvent(DataTableCacheGet.Event), existingEntryEvent))
            {
                validatedOk = false;
            }

            return validatedOk;
        }

        /// <summary>
        /// Collects confirmation questions in a fixed order: entry-master questions, cards being
        /// removed, card reassignments, unmet class requirements, manual disqualification, then
        /// non-competitive status. Returns an empty array when nothing needs confirming.
        /// </summary>
        public MultipleQuestion[] GetSaveQuestions(Entry existingEntryMaster, EntryEvent existingEntryEvent)
        {
            List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>();

            multipleQuestions.AddRange(entryMasterControl.SaveQuestions(existingEntryMaster));

            multipleQuestions.AddRange(ModifyEntryEventSiCardsControl<T>.SiCardsBeingRemovedQuestions(existingEntryEvent, CardNumbersToSave));

            foreach (int cardNumber in CardNumbersToSave)
            {
                SiCardUsesHelper siCardUses = GetSiCardUsesHelper(existingEntryMaster, existingEntryEvent, cardNumber);

                if (siCardUses.GotSiCardCouldBeReassigned)
                {
                    multipleQuestions.Add(new MultipleQuestion(siCardUses.ReassignSiCardQuestion));
                }
            }

            // Requirements are checked only when a class is chosen and its combined event supports
            // such checks.
            if (classObj.Value != null && SiTimingBase.Class.CanCheckClassRequirements(classObj.Value.Event.CombinedEvent))
            {
                if (!classObj.Value.RequirementsMet(Entry.GetCompetitorGenderDOBs(DataTableCacheGet.Event.CombinedEvent, entryMasterControl.GetCategory(), entryMasterControl.GetGenderDateOfBirths())))
                {
                    multipleQuestions.Add(new MultipleQuestion(classObj.Value.Name + " has Gender and/or Age requirements which are not met with this entry. Save anyway?"));
                }
            }

            if (_objDisqManual.Value)
            {
                multipleQuestions.Add(new MultipleQuestion("Are you sure you want to manually disqualify?"));
            }

            if (_objNonComp.Value != 65535)
            {
                multipleQuestions.Add(new MultipleQuestion("Are you sure you want to mark as non-competitve?"));
            }

            return multipleQuestions.ToArray();
        }

        /// <summary>
        /// Uses the same GotSiCardCouldBeReassigned test that produced the reassignment questions,
        /// and performs the reassignment inside the caller's transaction.
        /// </summary>
        protected void ReassignSiCards(DataTransaction transaction, Entry entryMaster, EntryEvent entryEvent)
        {
            foreach (int cardNumber in CardNumbersToSave)
            {
                SiCardUsesHelper siCardUses = GetSiCardUsesHelper(entryMaster, entryEvent, cardNumber);

                if (siCardUses.GotSiCardCouldBeReassigned)
                {
                    siCardUses.ReassignSiCards(transaction);
                }
            }
        }

        /// <summary>
        /// Copies the control values to the entry event and saves it before its cards, then
        /// creates, replaces or saves cards for the active card mode. A download passed in is
        /// linked to a new card with the same card number.
        /// </summary>
        protected void UpdateEntryEvent(DataTransaction transaction, EntryEvent entryEvent, Download download = null)
        {
            entryEvent.BibNumberAndColour = bibNumberEntryEvent.Value;
            entryEvent.Class = classObj.Value;
            entryEvent.StartTimePref = startTimePref.Value;
            entryEvent.Seeded = seeded.Value;
            entryEvent.AllocatedStartTime = startTime.Value;
            entryEvent.DisqManual = _objDisqManual.Value;
            entryEvent.Competitive = _objNonComp.Value;
           
            entryEvent.Save(transaction);

            if (cardSingle.Visible)
            {
                if (entryEvent.SiCards.Length > 0)
                {
                    // The stored first card is deleted, with its downloads and punches reassigned,
                    // when the box is cleared or holds a different number; for example, stored
                    // 1001 with 1002 typed removes 1001.
                    if (cardSingle.Value == null || entryEvent.SiCards[0].CardNumber != (int)cardSingle.Value)
                    {
                        entryEvent.SiCards[0].DeleteAndReassignDownloadsAndPunches(transaction);
                    }
                }

                // A card is created only when the entry event has no cards; with
                // specific-competitor allocation it is tied to the first competitor.
                if (entryEvent.SiCards.Length == 0 && cardSingle.Value != null)
                {
                    SiCard siCard = new SiCard(entryEvent, (int)cardSingle.Value);

                    if (DataTableCacheGet.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                    {
                        siCard.Competitor = entryEvent.Entry.Competitors[0];
                    }
                }
            }
            else
            {
                cardsMultiple.Save(transaction, entryEvent);
            }

            foreach (SiCard siCard in entryEvent.SiCards)
            {
                if (forceValidResultNextSave)
                {
                    siCard.ForceValidResult = true;
                }

                // Captured before Save so the new-record branch reflects the state before saving.
                bool isNewRecord = siCard.IsNewRecord;

                siCard.Save(transaction);

                // Only newly created cards are linked to the supplied download and searched for
                // existing downloads.
                if (isNewRecord)
                {
                    if (download != null && download.CardNumber == siCard.CardNumber)
                    {
                        new SiCardDownload(siCard, download).Save(transaction);
                    }

                    siCard.FindDownloads(transaction);
                }
            }
        }
        #endregion Save...

        #region Class only related...
        /// <summary>
        /// The base version only re-evaluates the force-valid button, since that depends on a class
        /// being chosen.
        /// </summary>
        protected virtual void ChangeClass()
        {
            ConfigureForceValidResult();
        }

        private void ChangeClassFilter()
        {
            RefreshClassList();
        }

        /// <summary>
        /// Controls only Enabled; visibility is decided in ShowData.
        /// </summary>
        protected void ConfigureForceValidResult()
        {
            saveAndForceValidResult.Enabled = (this.classObj.Value != null);
        }
        #endregion Class only related...

        #region "Don't Save Changes"...
        /// <summary>
        /// Closes the view without saving anything.
        /// </summary>
        private void Skip()
        {
            Application.CloseView();
        }

        protected override bool UpAllowed
        {
            get
            {
                return !skip.Visible;
            }
        }
        #endregion "Don't Save Changes"...

        #region Course...
        /// <summary>
        /// Default returns null; it is consulted only when gotCourseDropDown is true.
        /// </summary>
        protected virtual Course GetCourseSelected()
        {
            return null;
        }
        #endregion Course...

        #region Aborter...
        /// <summary>
        /// A control which can contain "extra controls" that will render the current data-entry/processing as void.
        /// </summary>
        protected class AborterControl
        {
            #region Member data...
            IAborter aborter;
            Button abortProgress;
            #endregion Member data...

            #region Public methods...
            /// <summary>
            /// Holds the aborter. BuildExtraControls must run before OpenViewShowData, because the
            /// button is created only there.
            /// </summary>
            public AborterControl(IAborter aborter)
            {
                this.aborter = aborter;
            }

            public void BuildExtraControls(LayoutPanel buttonsRow)
            {
                abortProgress = new Button(buttonsRow);
                abortProgress.SetImage("Stop.gif");
                abortProgress.ClickDelegate = AbortProgress;
            }
            #endregion Public methods...

            #region Controls and events...
            private void AbortProgress()
            {
                this.aborter.Abort();
            }

            /// <summary>
            /// Refreshes the button text from the aborter each time the view shows data.
            /// </summary>
            public void OpenViewShowData()
            {
                abortProgress.Text = aborter.AbortLabel;
            }
            #endregion Controls and events...
        }

        /// <summary>
        /// An interface for a control, typically containing "extra controls" that will render the current data-entry/processing as void.
        /// </summary>
        public interface IAborter
        {
            /// <summary>
            /// Whatever the implementing control can do to render the current data-entry/processing as void.
            /// </summary>
            void Abort();
            /// <summary>
            /// A control's UI label representing the "extra"control for rendering the current data-entry/processing as void. e.g. "Close Search Results"
            /// </summary>
            string AbortLabel { get; }
        }
        #endregion Aborter...
    }
}
