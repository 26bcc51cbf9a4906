/*
 * Edits the key settings of a combined event and of its single events through three views built
 * from two reusable control groups. CombinedEventControl covers competitor-count limits, SI-Card
 * allocation, country codes, entry bib numbers and course/class sort options on a CombinedEvent.
 * EventControl covers disqualification reasons, control naming, allocated start times, courses per
 * entry and override bib numbers on an Event. Each view builds its controls in DelayedBuild, fills
 * them in OpenViewShowData, gathers confirmation prompts from SaveQuestions and field errors from
 * ExtraValidation, then hands a DataTransaction to the controls' update methods in Save. Each
 * control reads and writes the record held by its view's DataTableCacheGet, so that cached record
 * is the state shared between showing, checking and saving.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using DisqReasonConfig = GaldaVio.SiTimingBase.DisqReasonConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Holds no state of its own; it only groups the private control sets and the three public
    /// views that combine them.
    /// </summary>
    public static class ModifyEventKeyDetailsView
    {
        // reusable controls
        private class CombinedEventControl<T> where T : DataTableCacheGetCombinedEvent
        {
            /// <summary>
            /// The owning view. Its DataTableCacheGet supplies the CombinedEvent that is read when
            /// showing data, compared against when validating, and written on save. The constraint
            /// on T lets both the combined-event view and the single-event view host this control.
            /// </summary>
            private View<SiTiming, SiTimingDatabase, T> view;
            /// <summary>
            /// Drives the other fields: leaving it re-enables or disables the min field and
            /// rebuilds the SI-Card allocation choices for the new count.
            /// </summary>
            private TextBoxInteger maxNumberCompetitors;
            /// <summary>
            /// Only enabled and required while the max is above one; otherwise the saved min is
            /// forced equal to the max.
            /// </summary>
            private TextBoxInteger minNumberCompetitors;
            /// <summary>
            /// Its choices depend on the max competitor count, so the list is rebuilt rather than
            /// set once.
            /// </summary>
            private DropDownList<CardAllocation> cardAllocation;
            private CheckBox useCountry;
            private BibNumberTypeControl<T> bibNumberTypeControlEntry;
            /// <summary>
            /// Edited as a set of flags through ValueFlags rather than a single choice.
            /// </summary>
            private CheckBoxList<CourseClassSortHelper.CourseClassSortOptions> courseClassSortOptions;

            /// <summary>
            /// bibNumberLabelPart is handed to the bib number control so each view can label the
            /// same control differently.
            /// </summary>
            public CombinedEventControl(View<SiTiming, SiTimingDatabase, T> view, string bibNumberLabelPart)
            {
                this.view = view;

                maxNumberCompetitors = new TextBoxInteger(view);
                maxNumberCompetitors.Label = "Max Competitors per Entry";
                maxNumberCompetitors.SetMinValue(0);
                // Only the max field has an exit handler, because the min field and the card list
                // depend on it but not on each other.
                maxNumberCompetitors.ExitDelegate = new TextBox.TextBoxFocusDelegate(ExitMaxNumberCompetitors);

                minNumberCompetitors = new TextBoxInteger(view);
                minNumberCompetitors.Label = "Min Competitors per Entry";
                minNumberCompetitors.SetMinValue(0);

                cardAllocation = new DropDownList<CardAllocation>(view);
                cardAllocation.Label = "SI-Card Allocation";
            
                useCountry = new CheckBox(view);
                useCountry.Text = "Use Country Codes?";

                bibNumberTypeControlEntry = new BibNumberTypeControl<T>(view, view);
                bibNumberTypeControlEntry.LabelPart = bibNumberLabelPart;

                courseClassSortOptions = new CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>(view, CheckBoxListStyle.Vertical);
                courseClassSortOptions.Label = "Course/Class Sort Options";

                List<GaldaVio.WinBase.CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>.CheckBoxListData> data = new List<CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>.CheckBoxListData>();
                // Every enum member except None becomes a tick box, so None can never be ticked as
                // an option.
                foreach (CourseClassSortHelper.CourseClassSortOptions sortOption in Enum.GetValues(typeof(CourseClassSortHelper.CourseClassSortOptions)))
                {
                    if (sortOption != CourseClassSortHelper.CourseClassSortOptions.None)
                    {
                        data.Add(new CheckBoxList<CourseClassSortHelper.CourseClassSortOptions>.CheckBoxListData(sortOption));
                    }
                }
                courseClassSortOptions.Data = data.ToArray();
            }

            /// <summary>
            /// Order matters: the stored max is placed in its field before the min enablement and
            /// the card list are worked out, and the card list is rebuilt for that count before the
            /// stored allocation is selected, so the saved choice is in the list when it is
            /// assigned.
            /// </summary>
            public void OpenViewShowData()
            {
                // This first refresh runs while the max field still holds whatever it held before,
                // or nothing, in which case a count of zero is used.
                RefreshCardAllocation();

                CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;
                maxNumberCompetitors.Value = combinedEvent.MaxNumberCompetitors;
                ConfigureMinNumberCompetitors();
                RefreshCardAllocation();
                minNumberCompetitors.Value = combinedEvent.MinNumberCompetitors;
                cardAllocation.Value = combinedEvent.CardAllocation;
                useCountry.Value = combinedEvent.UseCountry;
                // Entry bib numbers are hidden for relays, though the stored value is still loaded
                // and later written back.
                bibNumberTypeControlEntry.Visible = !combinedEvent.IsRelay;
                bibNumberTypeControlEntry.Value = combinedEvent.BibNumberTypeEntry;
                courseClassSortOptions.ValueFlags = combinedEvent.CourseClassSortOptions;
            }

            /// <summary>
            /// Runs when focus leaves the max field, keeping the min field and card list in step
            /// with the newly typed count.
            /// </summary>
            private void ExitMaxNumberCompetitors(TextBox tb)
            {
                ConfigureMinNumberCompetitors();
                RefreshCardAllocation();
            }

            /// <summary>
            /// True only when a max has been entered and it is above one. Example: max 3 gives
            /// true; max 1 or an empty field gives false.
            /// </summary>
            private bool ShouldUseMinNumberCompetitors
            {
                get
                {
                    if (maxNumberCompetitors.Value != null)
                    {
                        return maxNumberCompetitors.Value.Value > 1;
                    }

                    return false;
                }
            }

            private void ConfigureMinNumberCompetitors()
            {
                // Enable or disable the min competitors based on the max competitors
                this.minNumberCompetitors.Enabled = ShouldUseMinNumberCompetitors;
                // Making it required as well as enabled means a visible min field must be filled
                // before the form can pass.
                this.minNumberCompetitors.Required = ShouldUseMinNumberCompetitors;
            }

            /// <summary>
            /// Rebuilds the allocation list from CardAllocation.GetApplicable for the current max,
            /// with an empty max treated as 0, and labels each choice with its Legend for that
            /// count. The previous selection is restored only if it is still among the applicable
            /// allocations; otherwise the field is cleared. Example: an allocation picked while max
            /// was 4 that GetApplicable(1) no longer returns is cleared once max becomes 1.
            /// </summary>
            private void RefreshCardAllocation()
            {
                int numberCompetitors = 0;
                if (maxNumberCompetitors.Value != null)
                {
                    numberCompetitors = maxNumberCompetitors.Value.Value;
                }

                // If a card allocation is selected, ensure that it still is in the list and decide wether or not to clear it when refreshing the card allocation
                CardAllocation currentCardAllocation = cardAllocation.Value;
                bool selectCurrentCardAllocation = false;

                List<DropDownList<CardAllocation>.DropDownListData> data = new List<DropDownList<CardAllocation>.DropDownListData>();
                foreach (CardAllocation allocation in CardAllocation.GetApplicable(numberCompetitors))
                {
                    data.Add(new DropDownList<CardAllocation>.DropDownListData(allocation.Legend(numberCompetitors), allocation));
                    if (currentCardAllocation == allocation)
                    {
                        selectCurrentCardAllocation = true;
                    }
                }

                // Replacing the data happens before the value is set or cleared, so the selection
                // always refers to the new list.
                cardAllocation.Data = data.ToArray();

                if (selectCurrentCardAllocation)
                {
                    cardAllocation.Value = currentCardAllocation;
                }
                else
                {
                    cardAllocation.Clear();
                }
            }

            // returns warning questions to be answered
            public MultipleQuestion[] SaveQuestions
            {
                get
                {
                    // Collects yes/no prompts for the save step; each prompt is built with true as
                    // its second argument.
                    List<MultipleQuestion> questions = new List<MultipleQuestion>();

                    // Compares the edited values with the stored CombinedEvent, so a prompt only
                    // appears for an actual change.
                    CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;

                    // Prompts only when a new allocation is chosen, differs from the stored one,
                    // entries already hold SI-Cards, and the change goes from a
                    // specific-competitor allocation to one that is not. That is the same switch
                    // that makes UpdateCombinedEvent clear the Competitor on existing SI-Cards.
                    if (cardAllocation.ValueSelected && cardAllocation.Value != combinedEvent.CardAllocation &&
                        Entry.AnyEntriesWithSiCards(combinedEvent) && cardAllocation.Value.SpecificCompetitor == false && combinedEvent.CardAllocation.SpecificCompetitor == true)
                    {
                        questions.Add(new MultipleQuestion("This change to SI-Card allocation will remove all Competitor references from existing SI-Cards.\r\n\r\nContinue? NO UNDO POSSSIBLE!", true));
                    }

                    if (maxNumberCompetitors.Value != null)
                    {
                        // Example: a max of 11 raises the prompt; 10 does not.
                        if (maxNumberCompetitors.Value.Value > 10)
                        {
                            questions.Add(new MultipleQuestion(maxNumberCompetitors.Label + " seems large. Continue?", true));
                        }
                    }

                    return questions.ToArray();
                }
            }

            /// <summary>
            /// No bib number type chosen means the value is null; the single-event view uses this
            /// to compare entry and override bib settings.
            /// </summary>
            public bool UsingBibNumbers
            {
                get
                {
                    return bibNumberTypeControlEntry.Value != null;
                }
            }

            /// <summary>
            /// Runs every check rather than stopping at the first failure, so all field errors are
            /// set at once; any failure makes the result false.
            /// </summary>
            public bool Validate()
            {
                bool ok = true;

                CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;

                // can we change the number of allowed competitors per entry
                if (maxNumberCompetitors.Value != null)
                {
                    // Only applies when the max is being lowered and the combined event already
                    // has entries. The new max may not drop below the figure
                    // MinOrMaxNumberCompetitorsInUse returns with false. Example: stored 4,
                    // entered 2, in-use figure 3 gives an error; entering 3 passes.
                    if (combinedEvent.MaxNumberCompetitors > maxNumberCompetitors.Value.Value &&
                        Entry.AnyEntries(combinedEvent))
                    {
                        if (maxNumberCompetitors.Value.Value < Entry.MinOrMaxNumberCompetitorsInUse(combinedEvent, false))
                        {
                            maxNumberCompetitors.ValidationError = "You can't reduce number of competitors below the level that have been entered.";
                            ok = false;
                        }
                    }
                }

                if (ShouldUseMinNumberCompetitors)
                {
                    if (minNumberCompetitors.Value != null)
                    {
                        // Mirror of the max check: only when the min is being raised and entries
                        // exist, the new min may not exceed the figure returned with true.
                        // Example: stored min 1, entered 3, in-use figure 2 gives an error.
                        if (combinedEvent.MinNumberCompetitors < minNumberCompetitors.Value.Value &&
                            Entry.AnyEntries(combinedEvent))
                        {
                            if (minNumberCompetitors.Value.Value > Entry.MinOrMaxNumberCompetitorsInUse(combinedEvent, true))
                            {
                                minNumberCompetitors.ValidationError = "You can't increase number of competitors above the level that have been entered.";
                                ok = false;
                            }
                        }
                    }
                }

                if (ShouldUseMinNumberCompetitors)
                {
                    if (maxNumberCompetitors.Value != null && minNumberCompetitors.Value != null)
                    {
                        // Example: max 2 with min 3 puts the error on the max field.
                        if (maxNumberCompetitors.Value.Value < minNumberCompetitors.Value.Value)
                        {
                            // Min must be smaller than or equal to max
                            maxNumberCompetitors.ValidationError = "Max number of competitors cannot be less than the min.";
                            ok = false;
                        }

                        // This block only runs when the max is above one, so a min of 0 here
                        // always produces the error.
                        if (minNumberCompetitors.Value.Value == 0)
                        {
                            if (maxNumberCompetitors.Value.Value != 0)
                            {
                                // If min number of competitors is zero, then the max is also needs to be zero
                                minNumberCompetitors.ValidationError = "Min numer of competitors cannot be zero if max is not also zero.";
                                ok = false;
                            }
                        }
                    }
                }

                // Checks a changed allocation against SI-Cards already held by entries. Here a
                // null value is what counts as no selection, whereas SaveQuestions tests
                // ValueSelected.
                if (cardAllocation.Value != null && cardAllocation.Value != combinedEvent.CardAllocation &&
                    Entry.AnyEntriesWithSiCards(combinedEvent))
                {
                    // Moving to a specific-competitor allocation from one that is not is refused
                    // outright, because existing SI-Cards carry no Competitor to keep.
                    if (cardAllocation.Value.SpecificCompetitor == true && combinedEvent.CardAllocation.SpecificCompetitor == false)
                    {
                        cardAllocation.ValidationError = "You cannot select this type of SI-Card allocation as existing SI-Cards will not have Competitor references.";
                        ok = false;
                    }
                    else if (cardAllocation.Value.OneOnly)
                    {
                        // changing to One-Per-Team, One-Per-Competitor or One-Per-Competitor-Cumulative
                        // then must change SI-Cards to Entry OR One-Per-Entry
                        // or just to Entry when minNumberCompetitors == 0
                        if (cardAllocation.Value.PerEntry == true)
                        {
                            // A per-entry allocation fails if any entry holds more than one
                            // SI-Card.
                            if (Entry.AnyEntriesWithMoreThanOneSiCard(combinedEvent))
                            {
                                cardAllocation.ValidationError = "You cannot select this type of SI-Card allocation as at least one entry has too many SI-Cards.";
                                ok = false;
                            }
                        }
                        else if (cardAllocation.Value.SpecificCompetitor == true)
                        {
                            // A specific-competitor allocation fails if any competitor holds more
                            // than one SI-Card.
                            if (Entry.AnyCompetitorsWithMoreThanOneSiCard(combinedEvent))
                            {
                                cardAllocation.ValidationError = "You cannot select this type of SI-Card allocation as at least one competitor already has multiple SI-Cards.";
                                ok = false;
                            }
                        }
                        else if (Entry.AnyEntriesWithMoreSiCardsThanCompetitors(combinedEvent))
                        {
                            // The remaining OneOnly case fails when an entry holds more SI-Cards
                            // than it has competitors.
                            cardAllocation.ValidationError = "You cannot select this type of SI-Card allocation as at least one entry has too many SI-Cards.";
                            ok = false;
                        }
                    }

                    // Other changes are allowed. Eg One-Per-Team or One-Per-Competitor-Cumulative can
                    // always be changed between one to the other.
                    // Entry can be changed to everything. 
                    // Entry can be changed to One-Per-Team or One-Per-Competitor or One-Per-Competitor-Cumulative
                }

                // Bib number rules are checked against the combined event through its own
                // validator object, and a failure there also makes the result false.
                if (!bibNumberTypeControlEntry.Validate(new Entry.BibNumberTypeValidatorEntry(combinedEvent)))
                {
                    ok = false;
                }

                return ok;
            }

            /// <summary>
            /// Copies every field onto the cached CombinedEvent, saves it in the given transaction,
            /// then clears competitor links on SI-Cards when needed. It reads the field values
            /// directly, so it depends on Validate having passed first.
            /// </summary>
            public void UpdateCombinedEvent(DataTransaction transaction)
            {
                CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;

                bool reassignSiCardLocations = false;

                combinedEvent.MaxNumberCompetitors = maxNumberCompetitors.Value.Value;

                if (ShouldUseMinNumberCompetitors)
                {
                    combinedEvent.MinNumberCompetitors = minNumberCompetitors.Value.Value;
                }
                else
                {
                    // When the min is not in use it is set to the max. Example: max 1 stores min
                    // 1.
                    combinedEvent.MinNumberCompetitors = maxNumberCompetitors.Value.Value;
                }

                // The old allocation must be inspected here, before it is overwritten below, or
                // the switch away from a specific-competitor allocation could not be detected.
                if (combinedEvent.CardAllocation.SpecificCompetitor == true)
                {
                    // we need to reassign the SiCardLocations if we got switch away from the specific competitor
                    reassignSiCardLocations = true;
                }

                combinedEvent.CardAllocation = cardAllocation.Value;

                combinedEvent.UseCountry = useCountry.Value;

                combinedEvent.CourseClassSortOptions = courseClassSortOptions.ValueFlags;

                combinedEvent.BibNumberTypeEntry = bibNumberTypeControlEntry.Value;

                // The combined event is saved before the SI-Cards are changed, all within the same
                // transaction.
                combinedEvent.Save(transaction);

                // Clears links only when the allocation moved from specific-competitor to not
                // specific-competitor, the case SaveQuestions warns cannot be undone.
                if (reassignSiCardLocations && combinedEvent.CardAllocation.SpecificCompetitor == false)
                {
                    // For every event of the combined event, each SI-Card on each entry-event
                    // returned by the join has its Competitor set to null and is saved in the same
                    // transaction.
                    foreach (Event evnt in combinedEvent.Events)
                    {
                        // delete all the competitors in the si card locations of the entries
                        foreach (EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEventSiCardJoin(evnt))
                        {
                            foreach (SiCard siCardLocation in entryEvent.SiCards)
                            {
                                siCardLocation.Competitor = null;
                                siCardLocation.Save(transaction);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-event settings. It is shown on its own for an event inside a combined event, and
        /// alongside CombinedEventControl for a single event.
        /// </summary>
        private class EventControl
        {
            private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;
            /// <summary>
            /// Nested panel that turns the disqualification settings into a DisqReasonConfig, with
            /// null standing for the standard model.
            /// </summary>
            private DisqReasonControl disqReasonControl;
            private DropDownList<ControlNamingModel> controlNamingModel;
            private CheckBox allocatedStartTimes;
            private TextBoxInteger maxNumberCoursesPerEntry;
            private BibNumberTypeControl<DataTableCacheGetEvent> bibNumberTypeControlEntryEvent;

            public EventControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, string bibNumberLabelPart)
            {
                this.view = view;

                this.disqReasonControl = new DisqReasonControl(view);

                this.controlNamingModel = new DropDownList<ControlNamingModel>(view);
                this.controlNamingModel.Label = "Control Naming Model";

                // Offers one row for each ControlNamingModelEnum member for which
                // GetControlNamingModel returns a model; members with no model are left out.
                List<ControlNamingModel> newModelRows = new List<ControlNamingModel>();

                foreach (ControlNamingModel.ControlNamingModelEnum model in Enum.GetValues(typeof(ControlNamingModel.ControlNamingModelEnum)))
                {
                    ControlNamingModel existingModel = ControlNamingModel.GetControlNamingModel(model);
                    if (existingModel != null)
                    {
                        newModelRows.Add(existingModel);
                    }
                }

                this.controlNamingModel.SetDataDirect(newModelRows.ToArray());

                this.allocatedStartTimes = new CheckBox(view);
                this.allocatedStartTimes.Text = "Allocated start times?";

                this.maxNumberCoursesPerEntry = new TextBoxInteger(view);
                this.maxNumberCoursesPerEntry.Label = "Maximum Courses per Entry";
                // At least one course per entry must be allowed.
                this.maxNumberCoursesPerEntry.SetMinValue(1);

                this.bibNumberTypeControlEntryEvent = new BibNumberTypeControl<DataTableCacheGetEvent>(view, view);
                this.bibNumberTypeControlEntryEvent.LabelPart = bibNumberLabelPart;
            }

            /// <summary>
            /// For relays the start-time, courses-per-entry and bib fields are hidden, but their
            /// stored values are still loaded and later saved back.
            /// </summary>
            public void OpenViewShowData()
            {
                Event evnt = this.view.DataTableCacheGet.Event;

                this.disqReasonControl.Value = evnt.DisqReasonConfig;
                this.controlNamingModel.Value = evnt.ControlNamingModel;
                this.allocatedStartTimes.Visible = !evnt.IsRelay;
                this.allocatedStartTimes.Value = evnt.UseAllocatedStartTimes;
                this.maxNumberCoursesPerEntry.Visible = !evnt.IsRelay;
                this.maxNumberCoursesPerEntry.Value = evnt.MaximumCoursesPerEntryNonRelay;
                this.bibNumberTypeControlEntryEvent.Visible = !evnt.IsRelay;
                this.bibNumberTypeControlEntryEvent.Value = evnt.BibNumberTypeEntryEvent;
            }

            // returns warning questions to be answered
            public MultipleQuestion[] SaveQuestions
            {
                get
                {
                    List<MultipleQuestion> questions = new List<MultipleQuestion>();

                    // The prompt depends on the stored flag, so it only appears when allocated
                    // start times are being turned off.
                    Event evnt = this.view.DataTableCacheGet.Event;

                    if (evnt.UseAllocatedStartTimes && this.allocatedStartTimes.Value == false)
                    {
                        // Only asks if AnyAllocatedStartTimes reports existing allocated times for
                        // this event; switching off with none in place needs no confirmation.
                        if (EntryEvent.AnyAllocatedStartTimes(evnt))
                        {
                            questions.Add(new MultipleQuestion("You are switching off Allocated Start Times, this will remove all existing allocated start times.\r\n\r\nContinue? NO UNDO POSSSIBLE!", true));
                        }
                    }

                    return questions.ToArray();
                }
            }

            // Check to see if any of the Bib Number Switches are on that require bib numbers
            public bool UsingBibNumbers
            {
                get
                {
                    return this.bibNumberTypeControlEntryEvent.Value != null;
                }
            }

            /// <summary>
            /// Like the combined-event check, this runs every test and reports false if any field
            /// error was set.
            /// </summary>
            public bool Validate()
            {
                bool ok = true;

                Event evnt = this.view.DataTableCacheGet.Event;

                if (this.maxNumberCoursesPerEntry.Value != null)
                {
                    // Only applies when lowering the limit. The new value may not fall below
                    // MaxNumberCoursePerEntry for the event. Example: stored 3, entered 1, in-use
                    // 2 gives an error.
                    if (evnt.MaximumCoursesPerEntryNonRelay > this.maxNumberCoursesPerEntry.Value.Value)
                    {
                        if (this.maxNumberCoursesPerEntry.Value.Value < EntryEvent.MaxNumberCoursePerEntry(evnt))
                        {
                            this.maxNumberCoursesPerEntry.ValidationError = "You can't decrease the number of courses below the level that have been entered.";
                            ok = false;
                        }
                    }
                }

                if (!this.bibNumberTypeControlEntryEvent.Validate(new EntryEvent.BibNumberTypeValidatorEntryEvent(evnt)))
                {
                    ok = false;
                }

                return ok;
            }

            /// <summary>
            /// Writes every field onto the cached Event and saves it, then blanks allocated start
            /// times if they were switched off.
            /// </summary>
            public void UpdateEvent(DataTransaction transaction)
            {
                Event evnt = this.view.DataTableCacheGet.Event;

                // Must be decided from the stored flag before it is overwritten below; afterwards
                // the switch-off could no longer be detected.
                bool blankAllocatedStartTimes = false;

                evnt.DisqReasonConfig = this.disqReasonControl.Value;
                evnt.ControlNamingModel = this.controlNamingModel.Value;

                if (evnt.UseAllocatedStartTimes && this.allocatedStartTimes.Value == false)
                {
                    blankAllocatedStartTimes = true;
                }
                evnt.UseAllocatedStartTimes = this.allocatedStartTimes.Value;

                // Reads the number directly, so the field must hold a value; its minimum of 1 is
                // set in the constructor.
                evnt.MaximumCoursesPerEntryNonRelay = this.maxNumberCoursesPerEntry.Value.Value;

                evnt.BibNumberTypeEntryEvent = this.bibNumberTypeControlEntryEvent.Value;

                evnt.Save(transaction);

                // Blanking runs after the event itself has been saved, inside the same
                // transaction.
                if (blankAllocatedStartTimes == true)
                {
                    EntryEvent.BlankAllocatedStartTimes(transaction, evnt, false);
                }
            }

            /// <summary>
            /// Panel with a model choice of Orienteering (false) or Custom (true). Custom reveals
            /// the caps-lock, DNF and override options, and override reveals one text box per
            /// standard code.
            /// </summary>
            private class DisqReasonControl : LayoutPanel
            {
                private DropDownList<bool> disqReasonModel;
                private CheckBox capsLock;
                private CheckBox dnfOnly;
                private CheckBox overrideStandardCodes;
                // key standard code, value field
                private Dictionary<DisqReasonConfig.StandardCode, TextBoxText> standardCodeRows = new Dictionary<DisqReasonConfig.StandardCode, TextBoxText>();
                /// <summary>
                /// Spacer that is shown or hidden together with the Custom options.
                /// </summary>
                private Label blankLine;

                public DisqReasonControl(View view)
                    : base(view, false)
                {
                    this.disqReasonModel = new DropDownList<bool>(this);
                    this.disqReasonModel.Label = "Disqualify Reason Model";
                    // The change handlers on the model, caps-lock and override controls all rerun
                    // Configure so visibility follows each edit.
                    this.disqReasonModel.ChangeDelegate = ChangeDisqReasonModel;
                    this.disqReasonModel.Data = new DropDownList<bool>.DropDownListData[] { 
                        new DropDownList<bool>.DropDownListData("Orienteering", false),
                        new DropDownList<bool>.DropDownListData("Custom", true) 
                    };

                    this.capsLock = new CheckBox(this);
                    this.capsLock.Text = "Show all disqualification reasons in capitals?";
                    this.capsLock.ChangeDelegate = ChangeCapsLock;

                    this.dnfOnly = new CheckBox(this);
                    // The label names the DidNotFinish code by its formatted enum name.
                    this.dnfOnly.Text = "Show any disqualification for missing part of the course as " + DisqReasonConfig.StandardCode.DidNotFinish.ToString().FormatEnumName() + "?";

                    this.overrideStandardCodes = new CheckBox(this);
                    this.overrideStandardCodes.Text = "Override Standard Reason Codes?";
                    this.overrideStandardCodes.ChangeDelegate = ChangeOverrideStandardCodes;

                    foreach (DisqReasonConfig.StandardCode column in Enum.GetValues(typeof(DisqReasonConfig.StandardCode)))
                    {
                        TextBoxText newRow = new TextBoxText(this);
                        newRow.Label = column.ToString().FormatEnumName();
                        // Rows are optional, so a code's reason text may be left blank.
                        newRow.Required = false;
                        this.standardCodeRows.Add(column, newRow);
                    }

                    this.blankLine = new Label(view);
                }

                private void ChangeDisqReasonModel()
                {
                    Configure();
                }
                
                /// <summary>
                /// After reapplying visibility, when caps-lock is turned off while overriding, any
                /// row still holding the uppercased default is reset to the default casing. Rows
                /// the user edited are left untouched.
                /// </summary>
                private void ChangeCapsLock()
                {
                    Configure();

                    if (this.capsLock.Value == false && this.overrideStandardCodes.Value == true)
                    {
                        foreach (DisqReasonConfig.StandardCode mp in this.standardCodeRows.Keys)
                        {
                            if (this.standardCodeRows[mp].Value == DisqReasonHelper.StandardCodeToString(mp).ToUpper())
                            {
                                this.standardCodeRows[mp].Value = DisqReasonHelper.StandardCodeToString(mp);
                            }
                        }
                    }
                }

                /// <summary>
                /// Turning override on fills every row with its default reason text, replacing
                /// whatever the rows held before.
                /// </summary>
                private void ChangeOverrideStandardCodes()
                {
                    Configure();

                    if (this.overrideStandardCodes.Value == true)
                    {
                        foreach (DisqReasonConfig.StandardCode mp in this.standardCodeRows.Keys)
                        {
                            // show current values
                            this.standardCodeRows[mp].Value = DisqReasonHelper.StandardCodeToString(mp);
                        }
                    }
                }

                /// <summary>
                /// Derives all visibility from the two settings: the Custom options follow the
                /// model choice, and the code rows need both Custom and override. Each row's
                /// CapsLock also follows the caps-lock box.
                /// </summary>
                private void Configure()
                {
                    this.Border = this.disqReasonModel.Value;
                    this.capsLock.Visible = this.disqReasonModel.Value;
                    this.dnfOnly.Visible = this.disqReasonModel.Value;
                    this.overrideStandardCodes.Visible = this.disqReasonModel.Value;

                    foreach (TextBoxText tb in this.standardCodeRows.Values)
                    {
                        tb.CapsLock = this.capsLock.Value;
                        tb.Visible = this.disqReasonModel.Value && this.overrideStandardCodes.Value;
                    }

                    this.blankLine.Visible = this.disqReasonModel.Value;
                }

                /// <summary>
                /// Returns null for the Orienteering model. For Custom it builds a new config from
                /// the check boxes and, when overriding, keeps only the rows that differ from the
                /// default text.
                /// </summary>
                public DisqReasonConfig.DisqReasonConfig Value
                {
                    get
                    {
                        if (this.disqReasonModel.Value == false)
                        {
                            return null;
                        }

                        DisqReasonConfig.DisqReasonConfig disqReasonConfig = new DisqReasonConfig.DisqReasonConfig();

                        disqReasonConfig.CapsLock = this.capsLock.Value;
                        disqReasonConfig.DidNotFinish = this.dnfOnly.Value;

                        if (this.overrideStandardCodes.Value == true)
                        {
                            List<DisqReasonConfig.DisqReasonConfigStandardCode> standardCodesList = new List<DisqReasonConfig.DisqReasonConfigStandardCode>();
                            foreach (DisqReasonConfig.StandardCode mp in this.standardCodeRows.Keys)
                            {
                                // The default is uppercased when caps-lock is on before comparing.
                                // Example: with caps-lock on, a row equal to the uppercased
                                // default is not stored, while any other text is stored as a
                                // custom reason.
                                string currentReason = DisqReasonHelper.StandardCodeToString(mp);

                                if (this.capsLock.Value == true)
                                {
                                    currentReason = currentReason.ToUpper();
                                }

                                if (this.standardCodeRows[mp].Value != currentReason)
                                {
                                    DisqReasonConfig.DisqReasonConfigStandardCode standardCode = new DisqReasonConfig.DisqReasonConfigStandardCode();
                                    standardCode.StandardCode = mp;
                                    standardCode.Reason = this.standardCodeRows[mp].Value;
                                    standardCodesList.Add(standardCode);
                                }
                            }

                            // StandardCode is assigned only when at least one row differs from its
                            // default.
                            if (standardCodesList.Count > 0)
                            {
                                disqReasonConfig.StandardCode = standardCodesList.ToArray();
                            }
                        }

                        return disqReasonConfig;
                    }

                    set
                    {
                        // A null config selects Orienteering. The other boxes then keep their
                        // previous values but are hidden by Configure.
                        this.disqReasonModel.Value = value != null;

                        if (value != null)
                        {
                            this.capsLock.Value = value.CapsLock;
                            this.dnfOnly.Value = value.DidNotFinish;
                            // Override is ticked exactly when the config carries a StandardCode
                            // array.
                            this.overrideStandardCodes.Value = value.StandardCode != null;

                            if (value.StandardCode != null)
                            {
                                foreach (DisqReasonConfig.StandardCode mp in this.standardCodeRows.Keys)
                                {
                                    // Uses the first entry for this code; codes absent from the
                                    // array show their default text.
                                    DisqReasonConfig.DisqReasonConfigStandardCode existingStandardCode = Array.Find(value.StandardCode, findConfigCode => findConfigCode.StandardCode == mp);
                                    if (existingStandardCode != null)
                                    {
                                        this.standardCodeRows[mp].Value = existingStandardCode.Reason;
                                    }
                                    else
                                    {
                                        this.standardCodeRows[mp].Value = DisqReasonHelper.StandardCodeToString(mp);
                                    }
                                }
                            }
                        }
                        
                        // Runs last so visibility and caps-lock on the rows match the newly loaded
                        // values.
                        Configure();
                    }
                }
            }
        }

        /// <summary>
        /// View for a combined event, hosting only the combined-event control, with its bib label
        /// part set to "Combined Event Entry".
        /// </summary>
        public class ModifyEventKeyDetailsCombinedEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, ISaveView
        {
            private CombinedEventControl<DataTableCacheGetCombinedEvent> combinedEventControl;

            public ModifyEventKeyDetailsCombinedEventView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                // Controls are created here rather than in the constructor, so they exist by the
                // time OpenViewShowData and the save steps use them.
                this.combinedEventControl = new CombinedEventControl<DataTableCacheGetCombinedEvent>(this, "Combined Event Entry");
            }

            public override string GetName()
            {
                return "Key Settings";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                this.combinedEventControl.OpenViewShowData();
            }

            public override MultipleQuestion[] SaveQuestions
            {
                get
                {
                    // Base prompts come first, then the control's prompts.
                    List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
                    questions.AddRange(this.combinedEventControl.SaveQuestions);
                    return questions.ToArray();
                }
            }

            protected override bool ExtraValidation()
            {
                // The control's checks run even when the base validation has already failed, so
                // its field errors are still shown.
                bool ok = base.ExtraValidation();

                if (!this.combinedEventControl.Validate())
                {
                    ok = false;
                }

                return ok;
            }

            public void Save()
            {
                // Uses the base helper's ShowErrorOrClose form, passing a single delegate that
                // performs the update.
                base.RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
                {
                    this.combinedEventControl.UpdateCombinedEvent(transaction);
                });
            }
        }

        /// <summary>
        /// View for a single event. It hosts both controls on one DataTableCacheGetEvent, labelled
        /// "Entry" and "Override".
        /// </summary>
        public class ModifyEventKeyDetailsSingleEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
        {
            private CombinedEventControl<DataTableCacheGetEvent> combinedEventControl;
            private EventControl eventControl;

            public ModifyEventKeyDetailsSingleEventView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                this.combinedEventControl = new CombinedEventControl<DataTableCacheGetEvent>(this, "Entry");
                this.eventControl = new EventControl(this, "Override");
            }

            public override string GetName()
            {
                return "Key Settings";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                this.combinedEventControl.OpenViewShowData();
                this.eventControl.OpenViewShowData();
            }

            public override MultipleQuestion[] SaveQuestions
            {
                get
                {
                    List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
                    questions.AddRange(this.combinedEventControl.SaveQuestions);
                    questions.AddRange(this.eventControl.SaveQuestions);

                    // Warns when override bib numbers are chosen without entry bib numbers; the
                    // user may still save.
                    if (this.eventControl.UsingBibNumbers && !this.combinedEventControl.UsingBibNumbers)
                    {
                        questions.Add(new MultipleQuestion("You have chosen to use Override Bib Numbers, but not use Entry Bib Numbers.\r\n\r\nSave anyway?", true));
                    }

                    return questions.ToArray();
                }
            }

            protected override bool ExtraValidation()
            {
                bool ok = base.ExtraValidation();

                // Both controls are validated regardless of earlier failures, so every field error
                // is set together.
                if (!this.combinedEventControl.Validate())
                {
                    ok = false;
                }

                if (!this.eventControl.Validate())
                {
                    ok = false;
                }

                return ok;
            }

            public void Save()
            {
                // Combined-event settings are updated before event settings, both in the same
                // transaction. The second delegate passed is empty.
                base.RunTransactionShowError(delegate(DataTransaction transaction)
                {
                    this.combinedEventControl.UpdateCombinedEvent(transaction);
                    this.eventControl.UpdateEvent(transaction);
                }, delegate() {
                });
            }
        }

        /// <summary>
        /// View for one event inside a combined event, hosting only the per-event control with bib
        /// label part "Event".
        /// </summary>
        public class ModifyEventKeyDetailsEventInCombinedEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
        {
            private EventControl eventControl;

            public ModifyEventKeyDetailsEventInCombinedEventView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                this.eventControl = new EventControl(this, "Event");
            }

            public override string GetName()
            {
                return "Key Settings";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                this.eventControl.OpenViewShowData();
            }

            public override MultipleQuestion[] SaveQuestions
            {
                get
                {
                    List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
                    // Base prompts come first, then the event control's prompt about allocated
                    // start times.
                    questions.AddRange(this.eventControl.SaveQuestions);

                    return questions.ToArray();
                }
            }

            protected override bool ExtraValidation()
            {
                bool ok = base.ExtraValidation();

                // The event control's checks run even if the base validation failed.
                if (!this.eventControl.Validate())
                {
                    ok = false;
                }

                return ok;
            }

            public void Save()
            {
                // Same helper and empty second delegate as the single-event view, but only the
                // event is updated.
                base.RunTransactionShowError(delegate(DataTransaction transaction)
                {
                    this.eventControl.UpdateEvent(transaction);
                }, delegate() {
                });
            }
        }
    }
}
