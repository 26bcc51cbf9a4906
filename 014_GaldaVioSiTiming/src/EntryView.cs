/*
 * Presents a form for adding or changing a competition entry and its per-event record, in modes
 * fixed by constructor flags: plain add, modify, completing a download, and adding from a punch.
 * DelayedBuild creates the controls once and leaves mode-specific ones null when unused.
 * OpenViewShowData then fills them from cached data tables and from any download, punch or archive
 * supplied beforehand. The event decides whether a single card box or a multi-card control is
 * active, and every card read, search, validation and save branches on cardSingle.Visible.
 * ExtraValidation and SaveQuestions check and confirm the on-screen values, and Save writes the
 * master, card reassignments, the entry event and its cards in one retried transaction.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Implements ISaveView through Save and IClearView through ClearCriteria. The constructor
    /// flags are never changed afterwards, so the mode holds for the view's lifetime.
    /// </summary>
    public class EntryView : AddModifyEntryMasterViewBase, ISaveView, IClearView
    {
        #region Private data

        /// <summary>
        /// Together with isModifyEntryEvent, selects whether an existing Entry and EntryEvent are
        /// read from the data table cache or new ones are created on save.
        /// </summary>
        private bool isModifyEntryMaster;
        private bool isModifyEntryEvent;
        /// <summary>
        /// When true, both card controls are disabled, so the card numbers shown cannot be edited.
        /// </summary>
        private bool disableCardNumberChanges;
        /// <summary>
        /// Download mode adds the course drop-down and the status, course statistics and
        /// disqualification labels. On save it also links the cached Download to a newly created
        /// card.
        /// </summary>
        private bool isDownload;
        /// <summary>
        /// When true, a button closes the view without saving, and UpAllowed turns false.
        /// </summary>
        private bool skipButton;
        /// <summary>
        /// When true, the card number comes from the punch passed to AddEntryByPunch.
        /// OpenViewShowData reads that punch without a null check.
        /// </summary>
        private bool cardNumberFromPunch;
        /// <summary>
        /// Optional. When given, an abort button calling its Abort method is added and labelled
        /// from its AbortLabel.
        /// </summary>
        private IAborter aborter;
        /// <summary>
        /// Optional supplier of interim result settings for the calculated result display; null
        /// means none are used.
        /// </summary>
        private DownloadControl.GetInterimResultSettingsDelegate getInterimResultSettingsDelegate;
        private IPunchData addEntryByPunch;
        /// <summary>
        /// Set through the CardArchive property. In download mode it is handed to the master
        /// control when the view opens.
        /// </summary>
        private ICardArchive cardArchive;
        /// <summary>
        /// Holds the current event's courses and classes, loaded by GetCourses in OpenViewShowData;
        /// the course list and RefreshClassList read it.
        /// </summary>
        private CourseClassSelectionHelper courseClassSelectionHelper;
        /// <summary>
        /// Set by the force-valid save button and read by Save, which then marks every card of the
        /// entry event as forced valid. It is cleared after each save call and whenever validation
        /// fails, so it does not carry over to a later plain save.
        /// </summary>
        private bool forceValidResultNextSave;
        #endregion

        #region Controls

        /// <summary>
        /// Shown when AddModifyCombinedEventEntryView.UseSingleSiCardOnEntryView returns true for
        /// the event; cardsMultiple is used otherwise.
        /// </summary>
        private TextBoxCardNumber cardSingle = null;
        private DataLabel batteryStatusAddEntryByPunch = null;
        private Label combinedEventDetails = null;
        private Label eventDetails = null;
        private ModifyEntryEventSiCardsControl cardsMultiple = null;
        private BibNumberControl bibNumberEntryEvent = null;
        private TextBoxStatus relayNumber = null;
        /// <summary>
        /// Created only in download mode and null otherwise; RefreshClassList then skips course
        /// filtering.
        /// </summary>
        private DropDownList<Course> course = null;
        private DropDownList<Class> classObj = null;
        private CheckBox classFilter = null;
        private DropDownList<StartTimePreference?> startTimePref = null;
        private CheckBox seeded = null;
        private TextBoxTime startTime = null;
        private CheckBox _objDisqManual = null;
        private NonCompetitiveControl _objNonComp = null;
        private Button saveButtonAtBottom = null;
        private Button saveAndForceValidResult = null;
        /// <summary>
        /// Exists only when skipButton is set.
        /// </summary>
        private Button skip = null;
        private Button searchArchive = null;
        /// <summary>
        /// Exists only when an aborter is given.
        /// </summary>
        private Button abortProgress = null;
        /// <summary>
        /// These three labels exist only in download mode.
        /// </summary>
        private DataLabel downloadStatus = null;
        private DataLabel _objCourseStats = null;
        private DataLabel _objDisqReason = null;
        private DataLabel _objECardStatus = null;
        #endregion Controls


        #region Constructor

        /// <summary>
        /// Set up the view
        /// </summary>
        /// <param name="application"></param>
        /// <param name="parentView"></param>
        public EntryView(SiTiming application, View parentView, bool isModifyEntryMaster, bool isModifyEntryEvent, bool disableCardNumberChanges = false, bool isDownload = false, bool skipButton = false, bool cardNumberFromPunch = false, IAborter aborter = null, DownloadControl.GetInterimResultSettingsDelegate getInterimResultSettingsDelegate = null)
            : base(application, parentView)
        {
            // Only stores the mode flags. DelayedBuild and OpenViewShowData read them later to
            // decide which controls exist and how they are filled.
            this.isModifyEntryMaster = isModifyEntryMaster;
            this.isModifyEntryEvent = isModifyEntryEvent;
            this.disableCardNumberChanges = disableCardNumberChanges;
            this.isDownload = isDownload;
            this.skipButton = skipButton;
            this.cardNumberFromPunch = cardNumberFromPunch;
            this.aborter = aborter;
            this.getInterimResultSettingsDelegate = getInterimResultSettingsDelegate;
        }
        #endregion


        #region Generic Overrides

        /// <summary>
        /// Builds view
        /// </summary>
        protected override void DelayedBuild()
        {
            // Created here but filled in OpenViewShowData, which must run before RefreshClassList
            // reads AllClasses.
            courseClassSelectionHelper = new CourseClassSelectionHelper();

            LayoutPanel cardTo = new LayoutPanel(this, true);
            cardSingle = new TextBoxCardNumber(cardTo);
            cardSingle.Label = "SI-Card";
            cardSingle.Required = false;
            cardSingle.Enabled = (!disableCardNumberChanges);

            // Hidden until a punch supplies a battery reading in OpenViewShowData.
            batteryStatusAddEntryByPunch = new DataLabel(cardTo);
            batteryStatusAddEntryByPunch.Visible = false;
            batteryStatusAddEntryByPunch.SetFont(Label.FontType.Default);

            combinedEventDetails = new Label(this);
            combinedEventDetails.SetFont(Label.FontType.Default);
            combinedEventDetails.Text = "Combined Event Details:";

            // ChangeCompetitors is passed as the callback, so card rows and the class filter
            // follow changes to the competitor list.
            BuildEntryMasterControl(isModifyEntryMaster, true, ChangeCompetitors);

            eventDetails = new Label(this);
            eventDetails.SetFont(Label.FontType.Default);

            cardsMultiple = new ModifyEntryEventSiCardsControl(this, this, null);
            cardsMultiple.Enabled = (!disableCardNumberChanges);

            bibNumberEntryEvent = new BibNumberControl(this);

            relayNumber = new TextBoxStatus(this);

            // The course drop-down exists only in download mode. Choosing a course narrows the
            // class list and recomputes the result display.
            if (isDownload)
            {
                course = new DropDownList<Course>(this);
                course.Label = "Course";
                course.BlankMode = DropDownListBlankMode.AddBlankOption;
                course.Required = false;
                course.ChangeDelegate = this.ChangeCourse;
            }

            LayoutPanel classTo = new LayoutPanel(this, true);
            classObj = new DropDownList<Class>(classTo);
            classObj.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            classObj.ChangeDelegate = this.ClassChange;

            classFilter = new CheckBox(classTo);
            classFilter.ChangeDelegate = this.ChangeClassFilter;

            // The preference list is fixed here and never reloaded. The control is shown only for
            // events with allocated start times.
            startTimePref = new DropDownList<StartTimePreference?>(this);
            startTimePref.Label = "Start Preference";
            startTimePref.Required = false;
            startTimePref.SetDataDirect(new StartTimePreference?[] { StartTimePreference.NoPref, StartTimePreference.AsEarlyAsPossible, StartTimePreference.Morning, StartTimePreference.Afternoon, StartTimePreference.EarlierHalf, StartTimePreference.LaterHalf, StartTimePreference.Evening, StartTimePreference.MostSIControls });

            seeded = new CheckBox(this);
            seeded.Text = "Seeded";

            startTime = new TextBoxTime(this);
            startTime.Label = "Start Time";
            startTime.Required = false;

            _objDisqManual = new CheckBox(this);
            _objDisqManual.Text = "Manually Disqualify?";

            _objNonComp = new NonCompetitiveControl(new LayoutPanel(this, true));

            LayoutPanel saveTo = new LayoutPanel(this, true);
            saveButtonAtBottom = new Button(saveTo);
            saveButtonAtBottom.SetImage("Save.gif");
            saveButtonAtBottom.ClickDelegate = SaveFromButton;

            saveAndForceValidResult = new Button(saveTo);
            saveAndForceValidResult.ClickDelegate = this.SaveAndForceValidResult;

            if (skipButton)
            {
                skip = new Button(saveTo);
                skip.ClickDelegate = this.Skip;
            }
            searchArchive = new Button(saveTo);
            searchArchive.Text = "Find in Archive";
            searchArchive.SetImage("Find.gif");
            searchArchive.ClickDelegate = this.SearchArchive;
            // Clear is offered only in plain add mode. This matches Save, which clears the form
            // for the next entry in that mode and closes the view in all others.
            if (!isModifyEntryMaster && !isDownload && !cardNumberFromPunch)
            {
                Button clear = new Button(saveTo);
                clear.SetAction(WinAction.Clear);
            }
            if (aborter != null)
            {
                abortProgress = new Button(saveTo);
                abortProgress.SetImage("Stop.gif");
                abortProgress.ClickDelegate = this.AbortProgress;
            }
            // In download mode the disqualification reasons use a red title font so they stand out
            // from the course statistics.
            if (isDownload)
            {
                downloadStatus = new DataLabel(this);
                downloadStatus.SetFont(Label.FontType.Default);
                _objCourseStats = new DataLabel(this);
                _objDisqReason = new DataLabel(this);
                _objDisqReason.SetFont(Label.FontType.Title, System.Drawing.Color.Red);
            }
            _objECardStatus = new DataLabel(this);
            _objECardStatus.SetFont(Label.FontType.Title, System.Drawing.Color.Red);
        }

        private void AbortProgress()
        {
            // Guarded because the button exists only when an aborter was given.
            if (aborter != null)
            {
                aborter.Abort();
            }
        }

        // See whether we want to bother showing this view
        protected override bool CanShowView()
        {
            // Starts from the base result and only ever turns it false; each rule below checks the
            // cached event.
            bool showViewOk = base.CanShowView();
            Event e = DataTableCacheGet<Event>();
            // A relay event is shown only when both the master and the entry event are being
            // modified. Adding, or editing one side alone, is refused.
            if ((!isModifyEntryMaster) || (!isModifyEntryEvent))
            {
                if (e.IsRelay)
                {
                    showViewOk = false;
                }
            }
            // Outside download mode, editing the entry event without the master needs an event
            // with a single event and a single course per entry.
            if (!isDownload)
            {
                if (!(isModifyEntryMaster) && (!e.IsSingleEventAndSingleCoursePerEntry))
                {
                    // Only do Add/Modify EntryEvent alone on Single Event, single course
                    showViewOk = false;
                }
            }
            if (isModifyEntryMaster && !isModifyEntryEvent && e.MaximumCoursesPerEntryToUse > 1)
            {
                // In this situation, modifying the master only won't do, because don't know which of several other events
                // to modify within the Combined Event. Easier just to say no
                showViewOk = false;
            }
            return showViewOk;
        }

        /// <summary>
        /// Opens a view
        /// </summary>
        protected override void OpenViewShowData()
        {
            // The base data comes first. The helper then loads this event's courses and classes,
            // which the course list, class visibility and RefreshClassList below depend on.
            base.OpenViewShowData();

            Event e = DataTableCacheGet<Event>();
            courseClassSelectionHelper.GetCourses(e);

            // The combined and per-event headings appear only when the entry spans more than one
            // event or course. The heading uses the entry event's key title when modifying and the
            // event name otherwise.
            combinedEventDetails.Visible = (!e.IsSingleEventAndSingleCoursePerEntry);
            eventDetails.Text = (isModifyEntryEvent ? DataTableCacheGet<EntryEvent>().EntryEventKey.Title : e.Name) + " Details:";
            eventDetails.Visible = (!e.IsSingleEventAndSingleCoursePerEntry);

            cardsMultiple.SetEvent(e);

            // This visibility decides, for the rest of the view, whether card numbers come from
            // cardSingle or cardsMultiple.
            cardSingle.Visible = AddModifyCombinedEventEntryView.UseSingleSiCardOnEntryView(e);
            cardSingle.CardTypesAllowed = e.CardTypesAllowed;

            // course is non-null only in download mode.
            if (course != null)
            {
                List<DropDownList<Course>.DropDownListData> coursesD = new List<DropDownList<Course>.DropDownListData>();
                foreach (Course c in courseClassSelectionHelper.AllCourses)
                {
                    coursesD.Add(new DropDownList<Course>.DropDownListData(c.Name, c));
                }
                course.Data = coursesD.ToArray();
                // In download mode the class list is hidden when every class is a dummy one. It
                // stays visible when there are no classes at all.
                classObj.Visible = (courseClassSelectionHelper.AllClasses.Length == 0) || Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses);
            }
            // The gender/DOB filter box needs a visible class list, an event that can check class
            // requirements, and at least one class with requirements.
            classFilter.Visible = classObj.Visible && Class.CanCheckClassRequirements(e.CombinedEvent) && Class.AnyClassesWithRequirements(courseClassSelectionHelper.AllClasses);

            // Start preference, the seeded flag and start time apply only to events with allocated
            // start times, so they are shown and enabled together.
            startTimePref.Visible = (e.UseAllocatedStartTimes);
            startTimePref.Enabled = (e.UseAllocatedStartTimes);
            seeded.Visible = (e.UseAllocatedStartTimes);
            seeded.Enabled = (e.UseAllocatedStartTimes);
            bibNumberEntryEvent.Configure(e.BibNumberTypeEntryEvent);
            relayNumber.Visible = e.IsRelay;
            relayNumber.Label = EntryEvent.BibNumberTypeLabel(e, false);
            startTime.Visible = e.UseAllocatedStartTimes;
            startTime.Enabled = startTime.Visible;
            startTime.TimeFormat = e.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.ZeroIsMidnight);
            _objNonComp.Configure(e);
            _objNonComp.Visible = !e.IsRelay;
            _objNonComp.Enabled = !e.IsRelay;
            // First fill of the class list, before any existing class is selected.
            RefreshClassList();

            Entry existingEntryMaster = null;
            if (isModifyEntryMaster)
            {
                existingEntryMaster = DataTableCacheGet<Entry>();
            }
            EntryEvent existingEntryEvent = null;
            if (isModifyEntryEvent)
            {
                existingEntryEvent = DataTableCacheGet<EntryEvent>();
            }

            // A class is required when the existing entry event can already calculate a result, or
            // when the event does not match courses automatically on download.
            classObj.Required = (existingEntryEvent != null && existingEntryEvent.CanCalcResult(false)) || (!e.AutoDownloadCourseMatch);
            string saveLabel = existingEntryEvent == null ? "Save New Entry" : "Save Entry Changes";
            saveButtonAtBottom.Text = saveLabel;
            saveAndForceValidResult.Text = saveLabel + " + Force Valid Result";
            // Force valid is offered only when the event enables it and the existing entry event
            // can calculate a result. ConfigureForceValidResult additionally requires a selected
            // class.
            saveAndForceValidResult.Visible = (e.EnableForceValidResult && existingEntryEvent != null && existingEntryEvent.CanCalcResult(false));
            if (skip != null)
            {
                skip.Text = existingEntryEvent == null ? "Don't Create Entry" : "Don't Save Entry Changes";
            }

            // Every entry event of the existing master, across all events of the combined event,
            // is passed to the master control. With no master the array is empty.
            List<EntryEvent> entryEventsToLoadControlWith = new List<EntryEvent>();
            if (existingEntryMaster != null)
            {
                foreach (Event entrySpecEvent in e.CombinedEvent.Events)
                {
                    foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(existingEntryMaster, entrySpecEvent))
                    {
                        if (entryEvent == existingEntryEvent)
                        {
                            entryEventsToLoadControlWith.Add(existingEntryEvent);
                        }
                        else
                        {
                            entryEventsToLoadControlWith.Add(entryEvent);
                        }
                    }
                }
            }
            EntryMasterControl.RefreshData(existingEntryMaster, entryEventsToLoadControlWith.ToArray());

            // For existing cards, the multi control loads them from the entries, while the single
            // box takes only the first card of the entry event.
            if (!cardSingle.Visible)
            {
                cardsMultiple.SetEntry(existingEntryMaster, existingEntryEvent);
            }
            else
            {
                if ((existingEntryEvent != null) && (existingEntryEvent.SiCards.Length > 0))
                {
                    cardSingle.Value = existingEntryEvent.SiCards[0].CardNumber;
                }
            }
            if (existingEntryEvent != null)
            {
                if (existingEntryEvent.Class != null)
                {
                    // In download mode the course is set first and the class list rebuilt for it,
                    // so the class assigned below is present in the list.
                    if (course != null)
                    {
                        course.Value = existingEntryEvent.Class.Course;
                        RefreshClassList();
                    }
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

            // The status depends on the download's outcome. With no entry event, it went to the
            // unidentified pool. With a cached class, it was matched automatically. With no class
            // on the entry, the user must pick one. Otherwise the entry is already complete.
            if (isDownload)
            {
                //  Display text about download info
                Download download = DataTableCacheGet<Download>();
                Course downloadCourse = DataTableCacheGet<Course>();
                Class downloadClass = DataTableCacheGet<Class>();
                if (existingEntryEvent == null)
                {
                    downloadStatus.SetText("Download saved to unidentified pool. Complete the entry details on screen to create a new entry.", System.Drawing.Color.Red);
                }
                else
                {
                    if (downloadClass != null)
                    {
                        downloadStatus.SetText("Download saved to this existing entry. Course/Class set by AutoDownload course match - save to accept.", System.Drawing.Color.Red);
                    }
                    else if (existingEntryEvent.Class == null)
                    {
                        downloadStatus.SetText("Download saved to this existing entry. You should select a Course/Class.", System.Drawing.Color.Red);
                    }
                    else
                    {
                        downloadStatus.SetText("Download saved to this existing entry. Modify the details on screen if required.", System.Drawing.Color.Green);
                    }
                }
                // For a new entry, the downloaded card number prefills the first card of
                // competitor 0.
                if (existingEntryEvent == null)
                {
                    if (!cardSingle.Visible)
                    {
                        cardsMultiple.SetCardNumber(0, 0, download.CardNumber);
                    }
                    else
                    {
                        cardSingle.Value = download.CardNumber;
                    }
                }
                // A cached course from the download overrides the course loaded from the entry.
                // The class list is rebuilt before the cached class is selected.
                if (downloadCourse != null)
                {
                    course.Value = downloadCourse;
                    RefreshClassList();
                    if (downloadClass != null)
                    {
                        classObj.Value = downloadClass;
                    }
                }

                if (cardArchive != null)
                {
                    EntryMasterControl.SetArchiveData(cardArchive);
                }
            }
            // These run after all values are in place, since each reads the selected class, course
            // or card numbers.
            ConfigureForceValidResult();
            DisplayCardStatus();
            DisplayCalculatedResultThisCourse();

            bool gotStartTime = false;
            batteryStatusAddEntryByPunch.Visible = false;
            // With a card from a punch, the number prefills competitor 0's first card. In the
            // single box, a battery status is shown when one can be derived for the event date,
            // and the archive is searched at the end.
            if (cardNumberFromPunch)
            {
                if (!cardSingle.Visible)
                {
                    cardsMultiple.SetCardNumber(0, 0, addEntryByPunch.CardNumber);
                }
                else
                {
                    cardSingle.Value = addEntryByPunch.CardNumber;
                    CardBatteryLevel.BatteryStatus? bs = CardBatteryLevel.GetBatteryStatus(addEntryByPunch, e.Date);
                    if (bs.HasValue)
                    {
                        batteryStatusAddEntryByPunch.SetText(CardBatteryLevel.BatteryMessage(string.Empty, bs, false), CardBatteryLevel.BatteryStatusColour(bs));
                        batteryStatusAddEntryByPunch.Visible = true;
                    }
                }
                gotStartTime = true;
            }
            // Archive search is offered only when the combined event has a positive maximum number
            // of competitors.
            searchArchive.Visible = e.CombinedEvent.MaxNumberCompetitors > 0;

            if (aborter != null)
            {
                abortProgress.Text = aborter.AbortLabel;
            }

            // Runs last, after every other value is set, so the search sees the punch card number
            // just filled in.
            if (gotStartTime)
            {
                SearchArchive();
            }
        }

        /// <summary>
        /// Called by the master control when competitors change. Representations and the removed
        /// index go only to the multi card control, since the single box has no per-competitor
        /// rows. The class list is rebuilt only while the filter is on, because only then does it
        /// depend on the competitors.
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
        /// Rebuilds the class drop-down from the helper's classes and keeps the current choice if
        /// it is still listed. A class is listed when the filter is off or its requirements are met
        /// by the competitors' category, gender and birth dates. In download mode its course must
        /// also be the selected course, so an empty course gives an empty list. Example: classes A
        /// on course 1 and B on course 2, with course 1 selected and A a dummy class, gives the
        /// list [A] with A selected.
        /// </summary>
        private void RefreshClassList()
        {
            // Read before Data is replaced, so the previous choice can be restored.
            Class c = classObj.Value;

            List<Class> classesOk = new List<Class>();
            foreach (Class cl in courseClassSelectionHelper.AllClasses)
            {
                if (classFilter.Value == false || cl.RequirementsMet(Entry.GetCompetitorGenderDOBs(cl.Event.CombinedEvent, EntryMasterControl.GetCategory(), EntryMasterControl.GetGenderDateOfBirths())))
                {
                    if (course == null || (course.Value != null && cl.Course == course.Value))
                    {
                        classesOk.Add(cl);
                    }
                }
            }

            Class[] allClasses = classesOk.ToArray();

            string classUpper = "Class";
            string classLower = "Classes";
            bool addDummy = false;
            // Without a course list, the labels switch to Course/Courses when the event uses no
            // true classes.
            if (course == null)
            {
                if (!Class.AreAnyTrueClasses(allClasses))
                {
                    // This event does not use classes - no class file at all or all dummy classes. Use Course/Courses
                    classUpper = "Course";
                    classLower = "Courses";
                }
            }
            else
            {
                // In download mode, a course whose listed classes are all dummies gets its first
                // one selected automatically.
                if (allClasses.Length > 0 && (!Class.AreAnyTrueClasses(allClasses)))
                {
                    // This course does not use classes - select its dummy class.
                    addDummy = true;
                }
            }
            classObj.Label = classUpper;
            classFilter.Text = "Show only " + classLower + " which match Gender/Date of Birth";

            Class selectClass = null;
            List<DropDownList<Class>.DropDownListData> classesD = new List<DropDownList<Class>.DropDownListData>();
            foreach (Class cl in allClasses)
            {
                classesD.Add(new DropDownList<Class>.DropDownListData(cl.Name, cl));
                if (cl == c)
                {
                    selectClass = cl;
                }
            }
            classObj.Data = classesD.ToArray();
            // The dummy choice overrides any restored selection. When neither applies, Value is
            // not assigned here.
            if (addDummy)
            {
                selectClass = allClasses[0];
            }
            if (selectClass != null)
            {
                classObj.Value = selectClass;
            }
        }

        /// <summary>
        /// Search the card archive if possible
        /// </summary>
        private void SearchArchive()
        {
            // Builds one slot per competitor in the master control. Competitor 0 reads from the
            // single box when it is shown; every other slot reads the first card of that
            // competitor in the multi control. Search then runs with SearchFinished as the
            // callback.
            int?[] cardNumbersToConsider = new int?[EntryMasterControl.NumberCompetitors];
            for (int competitorNo = 0; competitorNo < cardNumbersToConsider.Length; competitorNo++)
            {
                if (cardSingle.Visible && competitorNo == 0)
                {
                    cardNumbersToConsider[competitorNo] = cardSingle.Value;
                }
                else
                {
                    cardNumbersToConsider[competitorNo] = cardsMultiple.GetCardNumber(competitorNo, 0);
                }
            }
            Search(cardNumbersToConsider, SearchFinished);
        }

        private void SearchFinished(int?[] cardNumbersOut)
        {
            // Fills in only cards that are still empty, so a hit never overwrites a number already
            // entered. Example: a result of [null, 12345] with competitor 1's first card empty
            // sets that card to 12345 and leaves competitor 0 untouched.
            for (int competitorNo = 0; competitorNo < cardNumbersOut.Length; competitorNo++)
            {
                if (cardNumbersOut[competitorNo] != null)
                {
                    // got hit
                    if (cardSingle.Visible && competitorNo == 0)
                    {
                        if (cardSingle.Value == null)
                        {
                            cardSingle.Value = cardNumbersOut[competitorNo];
                        }
                    }
                    else
                    {
                        if (cardsMultiple.GetCardNumber(competitorNo, 0) == null)
                        {
                            cardsMultiple.SetCardNumber(competitorNo, 0, cardNumbersOut[competitorNo].Value);
                        }
                    }
                }
            }
            DisplayCardStatus();
        }

        private void DisplayCardStatus()
        {
            // Collects the non-empty card numbers from whichever card control is active and shows
            // the archive message for them. With no cards, an empty array is passed.
            List<int> cardNumbers = new List<int>();
            if (cardSingle.Visible)
            {
                if (cardSingle.Value != null)
                {
                    cardNumbers.Add(cardSingle.Value.Value);
                }
            }
            else
            {
                cardNumbers.AddRange(cardsMultiple.AllVisibleNonNullCards);
            }
            Event e = DataTableCacheGet<Event>();
            _objECardStatus.Text = CardArchiveMessage.GetMessage(e, cardNumbers.ToArray()).Message;
        }

        /// <summary>
        /// Called when user presses Save button in view - defers to main form
        /// </summary>
        private void SaveFromButton()
        {
            Application.DoAction(WinAction.Save);
        }


        private void SaveAndForceValidResult()
        {
            // The flag is set before the save action runs, so Save marks every card of the entry
            // event as forced valid.
            forceValidResultNextSave = true;
            Application.DoAction(WinAction.Save);
        }

        /// <summary>
        /// What is to be created as a result of this screen - Entry or just EntryEvent?
        /// </summary>
        private Entry GetExistingEntryMaster()
        {
            // Null means a new Entry will be created on save.
            if (!isModifyEntryMaster)
            {
                return null;
            }
            else
            {
                return DataTableCacheGet<Entry>();
            }
        }

        private EntryEvent GetExistingEntryEvent()
        {
            // Null means a new EntryEvent will be created on save.
            if (!isModifyEntryEvent)
            {
                return null;
            }
            else
            {
                return DataTableCacheGet<EntryEvent>();
            }
        }

        /// <summary>
        /// For an existing entry event, the helper checks the card against that record. Otherwise
        /// it is built from the existing master (null when adding), the cached event, 1 and the
        /// card number. ExtraValidation, SaveQuestions and Save all use it to find errors and
        /// reassignable cards.
        /// </summary>
        private SiCardUsesHelper GetSiCardUsesHelper(Entry entryMaster, int cardNumber)
        {
            SiCardUsesHelper helper;
            if (isModifyEntryEvent)
            {
                helper = new SiCardUsesHelper(DataTableCacheGet<EntryEvent>(), cardNumber, false, false);
            }
            else
            {
                helper = new SiCardUsesHelper(GetExistingEntryMaster(), DataTableCacheGet<Event>(), 1, cardNumber);
            }
            return helper;
        }

        /// <summary>
        /// Proposed card numbers from the active control. SaveQuestions and Save each read it, so
        /// it reflects the screen at the moment of each call.
        /// </summary>
        private int[] CardNumbersToSave
        {
            get
            {
                if (cardSingle.Visible)
                {
                    return ModifyEntryEventSiCardsControl.CardNumbersProposedFromSingle(cardSingle);
                }
                else
                {
                    return cardsMultiple.AllVisibleNonNullCards;
                }
            }
        }

        /// <summary>
        /// Extra logic for validation. 
        /// </summary>
        /// <returns></returns>
        protected override bool ExtraValidation()
        {
            // Collects every error before returning, so each failing control shows its message at
            // once; validationOk only moves from true to false.
            bool validationOk = base.ExtraValidation();
            Event e = DataTableCacheGet<Event>();
            EntryEvent existingEntryEvent = GetExistingEntryEvent();
            // The start time must be unused on the class's course, apart from this entry event;
            // download mode skips the check.
            if ((startTime.Visible && !isDownload) && !EntryEvent.ValidateStartTimeUniqueCourse(classObj.Value, startTime.Value, existingEntryEvent))
            {
                startTime.ValidationError = "This start time is already taken on this course.";
                validationOk = false;
            }
            // An empty single box is allowed. A number is checked by the card-use helper, and a
            // non-empty Error blocks the save.
            if (cardSingle.Visible)
            {
                if (cardSingle.Value != null)
                {
                    SiCardUsesHelper helper = GetSiCardUsesHelper(GetExistingEntryMaster(), cardSingle.Value.Value);
                    if (!string.IsNullOrEmpty(helper.Error))
                    {
                        cardSingle.ValidationError = helper.Error;
                        validationOk = false;
                    }
                }
            }
            else
            {
                // The multi control validates each of its cards through the same helper via this
                // delegate.
                if (!cardsMultiple.Validate(delegate(int cardNumber) { return GetSiCardUsesHelper(GetExistingEntryMaster(), cardNumber); }))
                {
                    validationOk = false;
                }
            }
            if (!bibNumberEntryEvent.Validate(new EntryEvent.BibNumberTypeValidatorEntryEvent(e), existingEntryEvent))
            {
                validationOk = false;
            }

            // A failed validation clears the force-valid flag so a later plain save does not
            // inherit it.
            if (!validationOk)
            {
                forceValidResultNextSave = false;
            }

            // This check applies when modifying the master of a multi-event entry whose card
            // allocation is OneOnly but neither PerEntry nor SpecificCompetitor. In that case the
            // number of competitors may not fall below the stored count: for example, 3 stored and
            // 2 on screen fails.
            if (!e.IsSingleEventAndSingleCoursePerEntry && (!e.CombinedEvent.CardAllocation.PerEntry) && (!e.CombinedEvent.CardAllocation.SpecificCompetitor) && (e.CombinedEvent.CardAllocation.OneOnly) && isModifyEntryMaster && EntryMasterControl.NumberCompetitors < DataTableCacheGet<Entry>().Competitors.Length)
            {
                EntryMasterControl.SetCompetitorValidationError("Cannot reduce number of competitors here because of the effects on SI-Cards on other events within the Combined Event.");
                validationOk = false;
            }
            return validationOk;
        }

        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                // Questions are gathered in order: base ones, then cards being removed from the
                // existing entry event, one per card that could be reassigned, unmet class
                // gender/age requirements, manual disqualification, and non-competitive status.
                List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>();
                multipleQuestions.AddRange(base.SaveQuestions);
                multipleQuestions.AddRange(ModifyEntryEventSiCardsControl.SiCardsBeingRemovedQuestions(GetExistingEntryEvent(), CardNumbersToSave));
                foreach (int cardNumber in CardNumbersToSave)
                {
                    SiCardUsesHelper helper = GetSiCardUsesHelper(GetExistingEntryMaster(), cardNumber);
                    if (helper.GotSiCardCouldBeReassigned)
                    {
                        multipleQuestions.Add(new MultipleQuestion(helper.ReassignSiCardQuestion, true));
                    }

                }

                if ((classObj.Value != null) && Class.CanCheckClassRequirements(classObj.Value.Event.CombinedEvent) && (!classObj.Value.RequirementsMet(Entry.GetCompetitorGenderDOBs(DataTableCacheGet<Event>().CombinedEvent, EntryMasterControl.GetCategory(), EntryMasterControl.GetGenderDateOfBirths()))))
                {
                    multipleQuestions.Add(new MultipleQuestion(classObj.Value.Name + " has Gender and/or Age requirements which are not met with this entry. Save anyway?", true));
                }
                if (_objDisqManual.Value) multipleQuestions.Add(new MultipleQuestion("Are you sure you want to manually disqualify?", true));
                // Any value other than UInt16.MaxValue counts as non-competitive for this
                // question.
                if (_objNonComp.Value != UInt16.MaxValue) multipleQuestions.Add(new MultipleQuestion("Are you sure you want to mark as non-competitve?", true));
                return multipleQuestions.ToArray();
            }
        }
        public void Save()
        {
            // All database work runs inside the retried transaction delegate.
            // DataTableCacheRefresh is passed along, the success delegate decides whether to clear
            // or close, and exceptions go to Application.LogException.
            Application.Database.RunTransactionWithRetries(delegate(DataTransaction transaction)
            {
                Entry entry;
                if (isModifyEntryMaster)
                {
                    entry = DataTableCacheGet<Entry>();
                }
                else
                {
                    entry = new Entry(DataTableCacheGet<CombinedEvent>());
                }
                // The master is saved first, so a new Entry exists before the helpers and a new
                // EntryEvent refer to it.
                EntryMasterControl.Save(transaction, entry);

                // Cards the helper reports as reassignable are reassigned before the entry event
                // and its cards are saved.
                foreach (int cardNumber in CardNumbersToSave)
                {
                    SiCardUsesHelper helper = GetSiCardUsesHelper(entry, cardNumber);
                    if (helper.GotSiCardCouldBeReassigned)
                    {
                        helper.ReassignSiCards(transaction);
                    }
                }
                EntryEvent entryEvent;
                if (isModifyEntryEvent)
                {
                    entryEvent = DataTableCacheGet<EntryEvent>();
                }
                else
                {
                    // A new entry event uses 1 in its key, the same value GetSiCardUsesHelper uses
                    // for new entry events.
                    entryEvent = new EntryEvent(entry, new EntryEventKey(DataTableCacheGet<Event>(), 1));
                }
                entryEvent.BibNumberAndColour = bibNumberEntryEvent.Value;

                entryEvent.Class = classObj.Value;
                entryEvent.StartTimePref = startTimePref.Value;
                entryEvent.Seeded = seeded.Value;
                entryEvent.AllocatedStartTime = startTime.Value;
                entryEvent.DisqManual = _objDisqManual.Value;
                entryEvent.Competitive = _objNonComp.Value;
                entryEvent.Save(transaction, false, false);

                // For the single box, a stored first card that is empty on screen or differs from
                // the box is deleted, with its downloads and punches reassigned. A new SiCard is
                // built only when the entry event then has no card and a number was entered; it is
                // tied to the first competitor when cards are allocated to specific competitors.
                if (cardSingle.Visible)
                {
                    if (entryEvent.SiCards.Length > 0)
                    {
                        if (cardSingle.Value == null || entryEvent.SiCards[0].CardNumber != cardSingle.Value.Value)
                        {
                            entryEvent.SiCards[0].DeleteAndReassignDownloadsAndPunches(transaction, false);
                        }
                    }
                    if (entryEvent.SiCards.Length == 0)
                    {
                        if (cardSingle.Value != null)
                        {
                            SiCard siCard = new SiCard(entryEvent, cardSingle.Value.Value);
                            if (entry.CombinedEvent.CardAllocation.SpecificCompetitor)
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
                // Every card of the entry event is saved, carrying the force-valid flag when it is
                // set.
                foreach (SiCard siCard in entryEvent.SiCards)
                {
                    if (forceValidResultNextSave)
                    {
                        siCard.ForceValidResult = true;
                    }
                    // New-record status is read before Save, and only new cards get the download
                    // link and FindDownloads.
                    bool gotThisOne = (siCard.IsNewRecord);
                    siCard.Save(transaction, false, false);
                    if (gotThisOne)
                    {
                        // In download mode, the cached Download is linked only if its card number
                        // equals this card's.
                        if (isDownload)
                        {
                            Download download = DataTableCacheGet<Download>();
                            // check download belongs to this siCard
                            if (download.CardNumber == siCard.CardNumber)
                            {
                                new SiCardDownload(siCard, download).Save(transaction, false, false);
                            }
                        }
                        siCard.FindDownloads(transaction);
                    }
                }

            }, DataTableCacheRefresh,
            delegate()
            {
                // Plain add mode resets the form for another entry; modify, download and punch
                // modes close the view.
                if (!isModifyEntryMaster && !isDownload && !cardNumberFromPunch)
                {
                    // Addentry, so Clear and Add another
                    ClearAndInitialise();
                }
                else
                {
                    // Modifyentry
                    Application.CloseView();
                }
            }, Application.LogException);
            // Cleared after the transaction call so the flag applies to a single save only.
            forceValidResultNextSave = false;
        }

        /// <summary>
        /// Called when user clicks Clear button (used if not Add/Modify Entry context)
        /// </summary>
        public void ClearCriteria()
        {
            // Shares the reset used after a save in plain add mode.
            ClearAndInitialise();
        }

        /// <summary>
        /// Called when Clear button clicked.
        /// </summary>
        private void ClearAndInitialise()
        {
            // Clears the controls, then empties the master control and, when the multi card
            // control is in use, its entries.
            ClearView();


            EntryMasterControl.RefreshData(null, null);

            if (!cardSingle.Visible)
            {
                cardsMultiple.SetEntry(null, null);
            }
        }

        /// <summary>
        /// Display calculated result
        /// </summary>
        private void DisplayCalculatedResultThisCourse()
        {
            // Runs only in download mode. The course comes from the drop-down or, failing that,
            // from the selected class; with neither, both labels stay blank.
            if (isDownload)
            {
                _objCourseStats.Text = string.Empty;
                _objDisqReason.Text = string.Empty;
                Course c = null;
                if (course != null)
                {
                    c = course.Value;
                }

                if (c == null)
                {
                    if (classObj.Value != null)
                    {
                        // Might be able to deduce course from class.
                        c = classObj.Value.Course;
                    }
                }
                if (c != null)
                {
                    // We know the course
                    IEntryEventForCalculatedResult entryEventForResult = null;
                    // Without an entry event, the pending download is the result source. An
                    // existing entry event is used only if it can calculate a result.
                    if (!isModifyEntryEvent)
                    {
                        // In download context (for Unknown)
                        entryEventForResult = new PendingEntryEvent(DataTableCacheGet<Download>());
                    }
                    else
                    {
                        // within an Entry - but might want to calculate the Result on a along-the-way downloaded figure
                        // before save
                        EntryEvent entryEvent = DataTableCacheGet<EntryEvent>();
                        if (entryEvent.CanCalcResult(false))
                        {
                            // Modifying an EntryEvent which has already got a card no
                            entryEventForResult = entryEvent;
                        }
                    }
                    if (entryEventForResult != null)
                    {
                        CalculatedResult.ResultPublic result = CalculatedResult.CalculateResult(entryEventForResult, c);
                        InterimResultSettings interimResultSettings = null;
                        if (getInterimResultSettingsDelegate != null)
                        {
                            interimResultSettings = getInterimResultSettingsDelegate();
                        }
                        // The interim settings, when the delegate supplies them, are passed with
                        // the stored result to pick the figures shown below.
                        StoredResultAt storedResultAt = StoredResultHelper.GetResultAt(entryEventForResult, result.StoredResult, interimResultSettings);

                        // Time and Mass courses show the match percentage only when there are no
                        // interim settings. Points and laps courses show their score, and other
                        // methods leave the label blank.
                        switch (c.ResultMethod)
                        {
                            case ResultMethod.Time:
                            case ResultMethod.Mass:
                                if (interimResultSettings == null)
                                {
                                    _objCourseStats.Text = "Course Match = " + result.MatchPercent.ToString() + "%";
                                }
                                break;
                            case ResultMethod.PointsScore:
                                _objCourseStats.Text = "Score = " + c.FormatPoints(storedResultAt.FinalScore, true);
                                break;
                            case ResultMethod.Laps:
                                _objCourseStats.Text = "Laps = " + c.FormatLaps(storedResultAt.LapsScore);
                                break;
                        }

                        // Reasons from every split are joined with single spaces into one line.
                        List<CalculatedResult.DisqReason> disqAll = new List<CalculatedResult.DisqReason>();
                        foreach (CalculatedResult.SplitPublic split in result.Splits)
                        {
                            disqAll.AddRange(split.DisqReasons);
                        }
                        _objDisqReason.Text = CommonFunctions.GenericJoin(" ", disqAll.ToArray(), (disqReason) => disqReason.ReasonString);
                    }
                }
            }
        }
        public override string GetName()
        {
            // Download takes precedence over modify when choosing the title.
            if (isDownload)
            {
                return "Download Details";
            }
            if (isModifyEntryEvent)
            {
                return "Modify Entry";
            }
            return "Add Entry";
        }

        private void ChangeCourse()
        {
            // A new course changes the result display, the class list, and whether force valid can
            // be pressed.
            DisplayCalculatedResultThisCourse();
            RefreshClassList();
            ConfigureForceValidResult();
        }

        private void ClassChange()
        {
            DisplayCalculatedResultThisCourse();
            ConfigureForceValidResult();
        }

        private void ChangeClassFilter()
        {
            RefreshClassList();
        }

        private void ConfigureForceValidResult()
        {
            // Enabled only when the button is visible and a class is selected.
            saveAndForceValidResult.Enabled = saveAndForceValidResult.Visible && (classObj.Value != null);
        }
        #endregion Generic Overrides

        private void Skip()
        {
            // Closes without saving; nothing is written.
            Application.CloseView();
        }

        protected override bool UpAllowed
        {
            get
            {
                // Navigating up is disabled whenever the skip button is present.
                return (!skipButton);
            }
        }

        /// <summary>
        /// Implemented by callers that can stop a running process; passing one to the constructor
        /// adds the abort button.
        /// </summary>
        public interface IAborter
        {
            /// <summary>
            /// Label used on toolbar button if AbortCard is set
            /// </summary>
            string AbortLabel { get; }
            /// <summary>
            /// Method called when the Abort button is pressed.
            /// </summary>
            void Abort();
        }

        public void AddEntryByPunch(IPunchData punch)
        {
            // Must be called before the view opens when cardNumberFromPunch is set.
            addEntryByPunch = punch;
        }

        public ICardArchive CardArchive
        {
            set
            {
                // Write-only. It is read only in download mode when the view opens, so it must be
                // set before then.
                cardArchive = value;
            }
        }
    }
}
