/*
 * Searches the relay teams of the current event and opens a nested view that edits one team's
 * details, competitor names, categories and card numbers. Each filled-in filter yields an array of
 * teams; these are combined through RelayTeam.Intersection, sorted by the chosen keys and shown in
 * the grid. Drilling into a row records the team through DataTableCacheSetRelayTeam, then opens
 * the nested view, which reads it back through DataTableCacheGet.RelayTeam. The nested view and
 * its controls ask the outer view, through ModifySiCard and NumCardsForModify, how many card slots
 * to build and whether card numbers may be changed. Saving runs inside one transaction: every leg
 * control's PreSave runs first, then the team update, then each leg control's Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Search view for relay registrations, offered only when the current event is a relay event
    /// (see CanShowView).
    /// </summary>
    public class RelayRegistrationView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISearchView, IClearView
    {
        /// <summary>
        /// Built once in the constructor and reused for every drill-down, with this view as its
        /// parent; it reads the card settings back through its ParentView property.
        /// </summary>
        private readonly ModifyRelayTeamRegistrationView modifyView;
        private TextBoxInteger teamNumber;
        private TextBoxText teamName;
        private DropDownList<RelayClass> relayClass;
        private TextBoxText _objClubSearch;
        private TextBoxText countrySearch;
        private DropDownList<RelayTeam.SortOrder[]> sortOrder;
        private Grid<RelayTeam> teams;
        /// <summary>
        /// Caps the number of card slots per entry or competitor, but only when ModifySiCard is
        /// NumberOnScreen; NumCardsForModify reads its Value.
        /// </summary>
        private SpinBox limitNumberCards;

        public RelayRegistrationView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            modifyView = new ModifyRelayTeamRegistrationView(application, this);

        }

        /// <summary>
        /// Creates the controls only; their options, labels and visibility depend on the event and
        /// are filled in by OpenViewShowData each time the view opens.
        /// </summary>
        protected override void DelayedBuild()
        {
            // Filters
            teamNumber = new TextBoxInteger(this);
            teamNumber.Label = "Team Number";
            teamNumber.Required = false;

            teamName = new TextBoxText(this);
            teamName.Label = "Team Name";
            teamName.Required = false;

            relayClass = new DropDownList<RelayClass>(this);
            relayClass.BlankMode = DropDownListBlankMode.AddBlankOption;
            relayClass.Label = "Class";
            relayClass.Required = false;

            _objClubSearch = new TextBoxText(this);
            // Left without a label here because its label comes from the event's club type in
            // OpenViewShowData.
            _objClubSearch.Required = false;

            countrySearch = new TextBoxText(this);
            countrySearch.Label = "Country";
            countrySearch.Required = false;
            countrySearch.CapsLock = true;

            sortOrder = new DropDownList<RelayTeam.SortOrder[]>(this);
            // PickFirstOnClear together with Required means clearing selects the first option
            // ("Relay Class"), so DoSearch has sort keys to pass to the sorter.
            sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            sortOrder.Label = "Sort by";
            sortOrder.Required = true;

            LayoutPanel searchButtons = new LayoutPanel(this, true);
            Button search = new Button(searchButtons);
            // The Search and Clear actions line up with the Search and ClearCriteria methods this
            // class exposes through ISearchView and IClearView.
            search.SetAction(WinAction.Search);

            Button clear = new Button(searchButtons);
            clear.SetAction(WinAction.Clear);

            limitNumberCards = new SpinBox(this);
            limitNumberCards.SetRange(
                1, // defaultValue
                1, // minimum
                20, // maximum
                1); // minorChange



            // Display area
            teams = new Grid<RelayTeam>(this, 8);
            // The eight widths match column indexes 0 to 7 as filled in OpenViewShowData and
            // DoSearch; the narrow 50 at index 2 holds only the "n/c" marker.
            teams.setColumnWidths(new int[] { 80, 100, 50, 200, 100, 80, 50, 250 });
            // Drilling into a row hands that row's RelayTeam to DrillDown.
            teams.DrillDownDelegate = new Grid<RelayTeam>.GridDrillDownDelegate(DrillDown);
        }

        public override string GetName()
        {
            return "Relay Registration";
        }

        /// <summary>
        /// Starts from the base decision and can only turn it to false, never overrule a base
        /// refusal.
        /// </summary>
        protected override bool CanShowView()
        {
            bool showView = base.CanShowView();
            if (!DataTableCacheGet.Event.IsRelay)
            {
                showView = false;
            }
            return showView;
        }

        /// <summary>
        /// Rebuilds dropdown options, filter visibility and grid titles on every open, because
        /// classes, club type, country use and card allocation all come from the current event.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event objEvent = DataTableCacheGet.Event;

            // Relay Classes
            List<DropDownList<RelayClass>.DropDownListData> ddlDataClasses = new List<DropDownList<RelayClass>.DropDownListData>();
            // One option per relay class of the event; the blank option added through BlankMode
            // leaves relayClass.Value null, meaning no class filter.
            foreach (RelayClass relayClassCurrent in RelayClass.GetClassesForEvent(objEvent))
            {
                ddlDataClasses.Add(new DropDownList<RelayClass>.DropDownListData(relayClassCurrent.Name, relayClassCurrent));
            }
            relayClass.Data = ddlDataClasses.ToArray();

            // Ordering
            List<DropDownList<RelayTeam.SortOrder[]>.DropDownListData> ddlDataOrder = new List<DropDownList<RelayTeam.SortOrder[]>.DropDownListData>();
            // Each sort option carries an array of sort keys handed to RelayTeamSorter in
            // DoSearch; "Relay Class" lists class then team number.
            ddlDataOrder.Add(new DropDownList<RelayTeam.SortOrder[]>.DropDownListData("Relay Class", new RelayTeam.SortOrder[] { RelayTeam.SortOrder.RelayClass, RelayTeam.SortOrder.TeamNumber }));
            ddlDataOrder.Add(new DropDownList<RelayTeam.SortOrder[]>.DropDownListData("Team Number", new RelayTeam.SortOrder[] { RelayTeam.SortOrder.TeamNumber }));
            // Sorting by club is offered only when the event has a club type, and it is labelled
            // with that type's own label.
            if (objEvent.CombinedEvent.ClubType != null)
            {
                ddlDataOrder.Add(new DropDownList<RelayTeam.SortOrder[]>.DropDownListData(objEvent.CombinedEvent.ClubType.Label, new RelayTeam.SortOrder[] { RelayTeam.SortOrder.Club, RelayTeam.SortOrder.RelayClass, RelayTeam.SortOrder.TeamNumber }));
            }
            sortOrder.Data = ddlDataOrder.ToArray();

            // Basic fields
            _objClubSearch.Visible = (objEvent.CombinedEvent.ClubType != null);
            // The club filter gets a label only when a club type exists; otherwise it is hidden
            // and disabled just above and below.
            if (objEvent.CombinedEvent.ClubType != null)
            {
                _objClubSearch.Label = objEvent.CombinedEvent.ClubType.Label;
            }
            _objClubSearch.Enabled = (objEvent.CombinedEvent.ClubType != null);
            // The country filter is shown and enabled only for events that use countries.
            countrySearch.Visible = objEvent.CombinedEvent.UseCountry;
            countrySearch.Enabled = objEvent.CombinedEvent.UseCountry;

            // The label follows the allocation mode: "Limit of SI-Cards per Entry" when cards are
            // allocated per entry, otherwise "... per Competitor".
            limitNumberCards.Text = "Limit of SI-Cards per " + (DataTableCacheGet.Event.CombinedEvent.CardAllocation.PerEntry ? "Entry" : "Competitor");
            // The spin box matters only in NumberOnScreen mode; in the other modes
            // NumCardsForModify ignores it, so it is hidden.
            limitNumberCards.Visible = ModifySiCard == ModifySiCardType.NumberOnScreen;

            // Configure grid
            String[] strTitles = new String[teams.getColumnCount()];
            // The titles array is sized from the grid's column count; index 2 stays null, leaving
            // the "n/c" column untitled.
            strTitles[0] = "Team Number";
            strTitles[1] = "Class";
            // 2 (n/c) is blank
            strTitles[3] = "Team Name";
            // Category and club titles exist only when the event has those types; the matching
            // columns are hidden below when it does not.
            if (objEvent.RelayCategoryType != null)
            {
                strTitles[4] = objEvent.RelayCategoryType.Label;
            }
            if (objEvent.CombinedEvent.ClubType != null)
            {
                strTitles[5] = objEvent.CombinedEvent.ClubType.Label;
            }
            strTitles[6] = "Country";
            strTitles[7] = "Names";
            teams.SetTitles(strTitles);

            // Columns 4, 5 and 6 are hidden when the event has no category type, no club type or
            // no country use respectively.
            teams.setColumnHide(4, objEvent.RelayCategoryType == null);
            teams.setColumnHide(5, objEvent.CombinedEvent.ClubType == null);
            teams.setColumnHide(6, !objEvent.CombinedEvent.UseCountry);
        }

        /// <summary>
        /// On returning from the modify view the search is rerun so the grid shows saved changes;
        /// passing false stops a single-result search from reopening the team straight away.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();

            DoSearch(false);
        }

        /// <summary>
        /// A search started by the user may drill straight into a lone result.
        /// </summary>
        public void Search()
        {
            DoSearch(true);
        }

        /// <summary>
        /// Each filled-in filter adds one array of teams to a list; the arrays are combined through
        /// RelayTeam.Intersection, sorted, turned into grid rows and, for a user search with one
        /// hit, opened.
        /// </summary>
        private void DoSearch(bool userInitiated)
        {
            if (ValidateView()) // Checks required fields have been entered properly
            {
                Event cacheEvent = DataTableCacheGet.Event;

                List<RelayTeam[]> allFilteredTeams = new List<RelayTeam[]>();
                // teamNumber.Value is a nullable int and is null when the box is empty, so an
                // empty box adds no filter.
                if (teamNumber.Value != null)
                {
                    allFilteredTeams.Add(RelayTeam.GetTeamsByTeamNumber(cacheEvent, teamNumber.Value.Value));
                }
                if (relayClass.Value != null)
                {
                    // The class lookup takes only the class, not the event, since the class
                    // already belongs to one.
                    allFilteredTeams.Add(RelayTeam.GetTeamsInClass(relayClass.Value));
                }
                if (!String.IsNullOrEmpty(teamName.Value))
                {
                    allFilteredTeams.Add(RelayTeam.GetTeamsByName(cacheEvent, teamName.Value));
                }
                if (!String.IsNullOrEmpty(_objClubSearch.Value))
                {
                    allFilteredTeams.Add(RelayTeam.GetTeamsByClub(cacheEvent, _objClubSearch.Value, false));
                }
                if (!String.IsNullOrEmpty(countrySearch.Value))
                {
                    allFilteredTeams.Add(RelayTeam.GetTeamsByCountry(cacheEvent, countrySearch.Value));
                }

                RelayTeam[] filteredTeams;
                // With no filter filled in at all, every team of the event is listed instead of an
                // intersection.
                if (allFilteredTeams.Count > 0)
                {
                    filteredTeams = RelayTeam.Intersection<RelayTeam>(allFilteredTeams.ToArray());
                }
                else
                {
                    filteredTeams = RelayTeam.GetAllTeams(cacheEvent);
                }

                Array.Sort<RelayTeam>(filteredTeams, new RelayTeam.RelayTeamSorter(cacheEvent, sortOrder.Value)); // Sorted by whatever the user requested

                List<Grid<RelayTeam>.GridRow> rows = new List<Grid<RelayTeam>.GridRow>();
                foreach (RelayTeam relayTeam in filteredTeams)
                {
                    String[] strData = new String[teams.getColumnCount()];
                    // Index 2 is left null for competitive teams, so only non-competitive teams
                    // show "n/c".
                    strData[0] = relayTeam.TeamNumber.ToString();
                    strData[1] = relayTeam.RelayClass.Name;
                    if (relayTeam.NonCompetitive)
                    {
                        strData[2] = "n/c";
                    }
                    strData[3] = relayTeam.TeamName;
                    strData[4] = relayTeam.Category;
                    strData[5] = relayTeam.Club;
                    strData[6] = relayTeam.Country;
                    // Competitor names are joined with ", ", so three entries read "A, B, C".
                    strData[7] = String.Join(", ", relayTeam.EntryMasterNames);

                    rows.Add(new Grid<RelayTeam>.GridRow(strData, relayTeam));
                }
                teams.SetData(rows.ToArray());

                // Only a user-started search with exactly one match opens that team directly; a
                // rerun after returning from the modify view never does, so the user is not sent
                // back into it.
                if (userInitiated && rows.Count == 1)
                {
                    DrillDown(rows[0].Data);
                }
            }
        }

        /// <summary>
        /// ClearView resets every field, including the sort order, which would drop back to its
        /// first option; the choice is saved first and restored afterwards.
        /// </summary>
        public void ClearCriteria()
        {
            // Save the last sort order so that it is used for the next search
            RelayTeam.SortOrder[] lastSortOrder = sortOrder.Value;

            ClearView();

            sortOrder.Value = lastSortOrder;
        }

        /// <summary>
        /// Records the team for the modify view, then opens it; the order matters because the
        /// modify view reads the team from DataTableCacheGet.RelayTeam as it opens.
        /// </summary>
        private void DrillDown(RelayTeam relayTeam)
        {
            new DataTableCacheSetRelayTeam<DataTableCacheGetEvent>(this, relayTeam);
            Application.OpenView(modifyView);
        }

        /// <summary>
        /// How card numbers may be edited in the modify view; NumCardsForModify turns each value
        /// into a slot count.
        /// </summary>
        private enum ModifySiCardType
        {
            NotAllowed,
            SingleAlways,
            NumberOnScreen
        }

        /// <summary>
        /// Card numbers are editable only when cards are allocated per entry or each entry holds at
        /// most one competitor; for example, per-competitor allocation with three competitors per
        /// entry gives NotAllowed.
        /// </summary>
        private ModifySiCardType ModifySiCard
        {
            get
            {
                Event objEvent = DataTableCacheGet.Event;

                if (objEvent.CombinedEvent.CardAllocation.PerEntry || objEvent.CombinedEvent.MaxNumberCompetitors == 1)
                {
                    // A one-card-only allocation always gets exactly one slot; otherwise the user
                    // picks the slot count with the spin box.
                    if (objEvent.CombinedEvent.CardAllocation.OneOnly)
                    {
                        return ModifySiCardType.SingleAlways;
                    }
                    else
                    {
                        return ModifySiCardType.NumberOnScreen;
                    }
                }
                else
                {
                    return ModifySiCardType.NotAllowed;
                }
            }
        }

        /// <summary>
        /// Slot count per entry event: 1 for SingleAlways, the spin box value (1 to 20) for
        /// NumberOnScreen, and 0 for NotAllowed, which builds no card controls.
        /// </summary>
        private int NumCardsForModify
        {
            get
            {
                switch (ModifySiCard)
                {
                    case ModifySiCardType.SingleAlways:
                        return 1;

                    case ModifySiCardType.NumberOnScreen:
                        return limitNumberCards.Value;

                    default:
                        return 0;
                }
            }
        }

        #region ModifyRelayTeamRegistrationView
        /// <summary>
        /// Edit view for one relay team; it pairs a disabled "Existing Details" control with an
        /// editable "New Details" control for each name, category and card number.
        /// </summary>
        private class ModifyRelayTeamRegistrationView : View<SiTiming, SiTimingDatabase, DataTableCacheGetRelayTeam>, ISaveView
        {
            private TextBoxText relayClass;
            private TextBoxInteger teamNumber;
            private AddModifyRelayTeamControl<DataTableCacheGetRelayTeam> addModifyRelayTeamControl;
            /// <summary>
            /// Grows only through CreateEntryMasterControl; a control's position in the list sets
            /// its entry number.
            /// </summary>
            private List<RelayEntryMasterControl> entryMasterControls;

            public ModifyRelayTeamRegistrationView(SiTiming application, RelayRegistrationView parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                // Header
                relayClass = new TextBoxText(this);
                relayClass.Label = "Class";
                // Class and team number are shown read-only; this view does not change them.
                relayClass.Enabled = false;

                teamNumber = new TextBoxInteger(this);
                teamNumber.Label = "Team Number";
                teamNumber.Enabled = false;

                // Team details
                addModifyRelayTeamControl = new AddModifyRelayTeamControl<DataTableCacheGetRelayTeam>(this, this);

                // Column headings for the disabled existing values and the editable new values
                // laid out beneath them.
                LayoutPanel row1Panel = new LayoutPanel(this, true);
                foreach (String strLabel in new String[] { "Existing Details", "New Details" })
                {
                    Label lbl = new Label(row1Panel);
                    lbl.SetFont(Label.FontType.Title);
                    lbl.Text = strLabel;
                }
                // No need to create the entry master controls, CreateEntryMasterControl will do that for us as required

                entryMasterControls = new List<RelayEntryMasterControl>();
            }

            public override string GetName()
            {
                return "Modify Relay Team (Registration)";
            }

            /// <summary>
            /// Each later check overwrites the message from an earlier one, so the card-limit
            /// message wins over a name-style error, which wins over the base error.
            /// </summary>
            protected override String CanOpenViewError()
            {
                String result = base.CanOpenViewError();

                String strNameStyleError = DataTableCacheGet.RelayTeam.Event.CombinedEvent.NameStyleRelayError();
                if (!String.IsNullOrEmpty(strNameStyleError))
                {
                    result = strNameStyleError;
                }

                // Opening is refused when an entry event already holds more cards than there are
                // slots, because UpdateEntryEvent deletes every card missing from the slots; with
                // 3 cards and a limit of 2 the message reads "...maximum of 3 SI-Cards, but you
                // have picked a limit of 2."
                if (ParentView.ModifySiCard != ModifySiCardType.NotAllowed)
                {
                    int maxNumSiCards = 0;
                    foreach (EntryEvent entryEvent in DataTableCacheGet.RelayTeam.AllEntryEvents)
                    {
                        maxNumSiCards = Math.Max(maxNumSiCards, entryEvent.SiCards.Length);
                    }

                    if (maxNumSiCards > ParentView.NumCardsForModify)
                    {
                        result = "This Relay Team has got a maximum of " + maxNumSiCards.ToString() + " SI-Cards, but you have picked a limit of " + ParentView.NumCardsForModify.ToString() + ".";
                    }
                }

                return result;
            }

            /// <summary>
            /// Order matters: the team control is filled first, then ConfigureLegControls sets up
            /// one leg control per leg of the class, then each leg control shows its part of the
            /// team.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                RelayTeam relayTeam = DataTableCacheGet.RelayTeam;

                relayClass.Value = relayTeam.RelayClass.Name;
                teamNumber.Value = relayTeam.TeamNumber;

                addModifyRelayTeamControl.OpenViewShowData();
                addModifyRelayTeamControl.ShowRelayTeam(relayTeam);

                // Gets the current controls and the CreateEntryMasterControl factory, which it
                // calls to add controls when the class needs more legs than exist.
                RelayEntryMasterControlBase<DataTableCacheGetRelayTeam>.ConfigureLegControls(entryMasterControls.ToArray(), relayTeam.RelayClass, CreateEntryMasterControl);

                foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls)
                {
                    entryMasterControl.ShowEntryMaster(relayTeam);
                }
            }

            /// <summary>
            /// Numbers controls from 1 by list size: the first created is 1, the next 2; it must
            /// add to the list before another call so numbers stay unique.
            /// </summary>
            private RelayEntryMasterControl CreateEntryMasterControl()
            {
                RelayEntryMasterControl result = new RelayEntryMasterControl(this, entryMasterControls.Count + 1);
                entryMasterControls.Add(result);
                return result;
            }

            /// <summary>
            /// Validates every leg control instead of stopping at the first failure, so all
            /// controls can show their errors at once.
            /// </summary>
            protected override bool ExtraValidation()
            {
                bool ok = base.ExtraValidation();

                foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls)
                {
                    if (!entryMasterControl.Validate(entryMasterControls.ToArray(), DataTableCacheGet.RelayTeam))
                    {
                        ok = false;
                    }
                }

                return ok;
            }
            /// <summary>
            /// Questions come from the base view, then the team control, then each leg control in
            /// list order.
            /// </summary>
            public override MultipleQuestion[] SaveQuestions
            {
                get
                {
                    List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
                    questions.AddRange(addModifyRelayTeamControl.SaveQuestions);
                    foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls)
                    {
                        questions.AddRange(entryMasterControl.SaveQuestions(DataTableCacheGet.RelayTeam));
                    }
                    return questions.ToArray();
                }
            }

            /// <summary>
            /// All PreSave calls finish before the team is updated and before any leg control's
            /// Save, all within the same transaction.
            /// </summary>
            public void Save()
            {
                RunTransactionShowErrorOrClose(
                    delegate(DataTransaction transaction)
                    {
                        foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls)
                        {
                            entryMasterControl.PreSave(transaction, DataTableCacheGet.RelayTeam);
                        }

                        addModifyRelayTeamControl.UpdateRelayTeam(transaction, DataTableCacheGet.RelayTeam);
                        foreach (RelayEntryMasterControl entryMasterControl in entryMasterControls)
                        {
                            entryMasterControl.Save(transaction, DataTableCacheGet.RelayTeam);
                        }
                    });
            }


            /// <summary>
            /// The constructor only accepts a RelayRegistrationView as parent, so the as-cast
            /// returns it and gives access to the private card settings.
            /// </summary>
            public RelayRegistrationView ParentView
            {
                get
                {
                    return base.ParentView as RelayRegistrationView;
                }
            }

            /// <summary>
            /// One leg's controls: old and new name pairs for each competitor, old and new
            /// categories, and per-entry-event card controls from CreateEntryEventControl.
            /// </summary>
            private class RelayEntryMasterControl : RelayEntryMasterControlBase<DataTableCacheGetRelayTeam>
            {
                private readonly ModifyRelayTeamRegistrationView view;

                /// <summary>
                /// Set by Configure and read by GetCategoryType, so inactive controls report no
                /// category type.
                /// </summary>
                private bool active;
                private LayoutPanel namePanel;
                private List<ForenameSurnameControl> oldNames;
                private List<ForenameSurnameControl> newNames;
                private CategoryControl<DataTableCacheGetRelayTeam> oldCategory;
                private CategoryControl<DataTableCacheGetRelayTeam> newCategory;

                /// <summary>
                /// Only the panels and category controls are made here; name pairs are added by
                /// Configure once the competitor count is known.
                /// </summary>
                public RelayEntryMasterControl(ModifyRelayTeamRegistrationView view, int entryNumber)
                    : base(view, entryNumber)
                {
                    this.view = view;

                    namePanel = new LayoutPanel(this, false);
                    oldNames = new List<ForenameSurnameControl>();
                    newNames = new List<ForenameSurnameControl>();

                    LayoutPanel categoryPanel = new LayoutPanel(this, true);
                    // Both category controls share GetCategoryType, so while the leg is inactive
                    // they see a null type.
                    this.oldCategory = new CategoryControl<DataTableCacheGetRelayTeam>(view, categoryPanel, GetCategoryType);
                    this.newCategory = new CategoryControl<DataTableCacheGetRelayTeam>(view, categoryPanel, GetCategoryType);
                }

                protected override RelayEntryMasterControlBase<DataTableCacheGetRelayTeam>.RelayEntryEventControlBase CreateEntryEventControl()
                {
                    return new RelayEntryEventControl(this);
                }

                /// <summary>
                /// Inactive legs hide all name pairs; active legs make sure MaxNumberCompetitors
                /// pairs exist. Pairs are only ever added, never removed, so a later call with a
                /// smaller maximum keeps the extras, which ShowEntryMaster hides.
                /// </summary>
                protected override void Configure(bool active)
                {
                    this.active = active;

                    if (!active)
                    {
                        foreach (ForenameSurnameControl control in oldNames)
                        {
                            control.Visible = false;
                        }
                        foreach (ForenameSurnameControl control in newNames)
                        {
                            control.Visible = false;
                        }
                        oldCategory.Configure();
                        newCategory.Configure();
                    }
                    else
                    {
                        // Add controls until we have enough
                        for (int i = 0; i < view.DataTableCacheGet.Event.CombinedEvent.MaxNumberCompetitors; i++)
                        {
                            // Adds exactly one pair per missing index; with a maximum of 3 and one
                            // existing pair, i=0 is skipped and i=1 and i=2 each add a pair.
                            if (oldNames.Count == i)
                            {
                                // Old and new name controls share one panel so each pair sits
                                // together.
                                LayoutPanel oldNamesPanel = new LayoutPanel(namePanel, true);
                                ForenameSurnameControl oldNameControl = new ForenameSurnameControl(oldNamesPanel);
                                oldNameControl.Required = false;
                                oldNameControl.Enabled = false;
                                oldNames.Add(oldNameControl);

                                ForenameSurnameControl newNameControl = new ForenameSurnameControl(oldNamesPanel);
                                newNameControl.Required = false;
                                newNames.Add(newNameControl);
                            }
                        }
                        oldCategory.Configure();
                        // Enabled is set after Configure so the existing category stays read-only.
                        oldCategory.Enabled = false;
                        newCategory.Configure();
                    }
                }

                private CategoryType GetCategoryType()
                {
                    if (!active)
                    {
                        return null;
                    }
                    return view.DataTableCacheGet.Event.CombinedEvent.CategoryType;
                }

                /// <summary>
                /// Relies on Configure having built at least as many name pairs as the entry has
                /// competitors; both old and new start with the current name so unchanged fields
                /// save unchanged.
                /// </summary>
                protected override void ShowEntryMaster(RelayTeam relayTeam, Entry entryMaster)
                {
                    for (int i = 0; i < entryMaster.Competitors.Length; i++)
                    {
                        oldNames[i].Value = entryMaster.Competitors[i].ForenameSurname;
                        newNames[i].Value = entryMaster.Competitors[i].ForenameSurname;
                        oldNames[i].Visible = true;
                        newNames[i].Visible = true;
                    }
                    // Hides the pairs beyond the competitor count, e.g. slots 2 and 3 when only
                    // two competitors are entered against a maximum of 3.
                    for (int i = entryMaster.Competitors.Length; i < oldNames.Count; i++)
                    {
                        oldNames[i].Visible = false;
                        newNames[i].Visible = false;
                    }

                    oldCategory.Value = entryMaster.Category;
                    newCategory.Value = entryMaster.Category;
                }

                /// <summary>
                /// Only visible new names are validated, so hidden spare slots never block saving;
                /// every field is checked even after a failure.
                /// </summary>
                protected override bool ExtraValidate(Entry existingEntryMaster)
                {
                    bool result = true;

                    foreach (ForenameSurnameControl newName in newNames)
                    {
                        if (newName.Visible)
                        {
                            if (!newName.Validate())
                            {
                                result = false;
                            }
                        }
                    }

                    if (!newCategory.Validate())
                    {
                        result = false;
                    }
                    return result;
                }
                /// <summary>
                /// Questions come only from visible name slots, plus the new category.
                /// </summary>
                protected override MultipleQuestion[] ExtraSaveQuestions(Entry existingEntryMaster)
                {
                    List<MultipleQuestion> questions = new List<MultipleQuestion>();

                    foreach (ForenameSurnameControl newName in newNames)
                    {
                        if (newName.Visible)
                        {
                            questions.AddRange(newName.SaveQuestions);
                        }
                    }

                    questions.AddRange(newCategory.SaveQuestions);
                    return questions.ToArray();
                }

                /// <summary>
                /// Writes new names by index, which matches the competitor order ShowEntryMaster
                /// used; each competitor is saved before the category is set and the entry is
                /// saved.
                /// </summary>
                protected override void UpdateEntryMaster(DataTransaction transaction, Entry entryMaster)
                {
                    for (int i = 0; i < entryMaster.Competitors.Length; i++)
                    {
                        entryMaster.Competitors[i].ForenameSurname = newNames[i].Value;
                        entryMaster.Competitors[i].Save(transaction, false, false);
                    }
                    entryMaster.Category = newCategory.Value;

                    entryMaster.Save(transaction, false, false);
                }

                /// <summary>
                /// Per-entry-event card number controls: a disabled row of existing numbers above
                /// an editable row of new numbers.
                /// </summary>
                private class RelayEntryEventControl : RelayEntryEventControlBase
                {
                    private RelayEntryMasterControl entryMasterControl;
                    private LayoutPanel oldCardPanel;
                    private List<TextBoxCardNumber> oldCardNumbers;
                    private LayoutPanel newCardPanel;
                    private List<TextBoxCardNumber> newCardNumbers;

                    public RelayEntryEventControl(RelayEntryMasterControl entryMasterControl)
                        : base(entryMasterControl)
                    {
                        this.entryMasterControl = entryMasterControl;

                        LayoutPanel cardsPanel = new LayoutPanel(this, true);
                        this.oldCardPanel = new LayoutPanel(cardsPanel, true);
                        this.oldCardNumbers = new List<TextBoxCardNumber>();
                        this.newCardPanel = new LayoutPanel(cardsPanel, true);
                        this.newCardNumbers = new List<TextBoxCardNumber>();
                    }

                    /// <summary>
                    /// Inactive events hide all card slots; active ones ensure NumCardsForModify
                    /// pairs exist, so a zero count adds nothing. Slots are only added, never
                    /// removed.
                    /// </summary>
                    protected override void Configure(bool active)
                    {
                        if (!active)
                        {
                            foreach (TextBoxCardNumber cardNumber in oldCardNumbers)
                            {
                                cardNumber.Visible = false;
                            }
                            foreach (TextBoxCardNumber cardNumber in newCardNumbers)
                            {
                                cardNumber.Visible = false;
                            }
                        }
                        else
                        {
                            // Add controls until we have enough
                            for (int i = 0; i < entryMasterControl.view.ParentView.NumCardsForModify; i++)
                            {
                                if (oldCardNumbers.Count == i)
                                {
                                    TextBoxCardNumber oldCardNumberControl = new TextBoxCardNumber(oldCardPanel);
                                    oldCardNumberControl.Required = false;
                                    oldCardNumberControl.Enabled = false;
                                    oldCardNumbers.Add(oldCardNumberControl);

                                    TextBoxCardNumber newCardNumberControl = new TextBoxCardNumber(newCardPanel);
                                    newCardNumberControl.Required = false;
                                    newCardNumbers.Add(newCardNumberControl);
                                }

                                // Only the first slot of each row is labelled, "SI-Card" for a
                                // single slot or "SI-Cards" when there are several.
                                if (i == 0)
                                {
                                    String strLabel = "SI-Card";
                                    if (entryMasterControl.view.ParentView.NumCardsForModify > 1)
                                    {
                                        strLabel += "s";
                                    }
                                    oldCardNumbers[i].Label = strLabel;
                                    newCardNumbers[i].Label = strLabel;
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// Fills as many slots as the event has cards, up to the slot count; new
                    /// numbers are editable only when the event's cards are not protected, and
                    /// accept only the event's allowed card types.
                    /// </summary>
                    protected override void ShowEntryEvent(EntryEvent entryEvent)
                    {
                        for (int i = 0; i < entryMasterControl.view.ParentView.NumCardsForModify; i++)
                        {
                            if (entryEvent.SiCards.Length > i)
                            {
                                oldCardNumbers[i].Value = entryEvent.SiCards[i].CardNumber;
                                newCardNumbers[i].Value = entryEvent.SiCards[i].CardNumber;
                            }
                            newCardNumbers[i].Enabled = !entryEvent.SiCardsShouldBeProtected;

                            oldCardNumbers[i].Visible = true;
                            newCardNumbers[i].Visible = true;

                            newCardNumbers[i].CardTypesAllowed = entryEvent.Event.CardTypesAllowed;
                        }
                        // Hides slots beyond the current count, which remain when the spin box
                        // limit is lowered after a larger one built more.
                        for (int i = entryMasterControl.view.ParentView.NumCardsForModify; i < oldCardNumbers.Count; i++)
                        {
                            oldCardNumbers[i].Visible = false;
                            newCardNumbers[i].Visible = false;
                        }
                    }

                    /// <summary>
                    /// Only the first NumCardsForModify new-number controls are returned, so hidden
                    /// spare slots are left out.
                    /// </summary>
                    protected override GaldaVio.WinBase.TextBoxCardNumber[] CardNumberControlsInUse
                    {
                        get
                        {
                            TextBoxCardNumber[] controls = new TextBoxCardNumber[entryMasterControl.view.ParentView.NumCardsForModify];
                            for (int i = 0; i < entryMasterControl.view.ParentView.NumCardsForModify; i++)
                            {
                                controls[i] = newCardNumbers[i];
                            }
                            return controls;
                        }
                    }

                    /// <summary>
                    /// Compares the entered numbers with the stored cards: stored cards not entered
                    /// are deleted, entered numbers not stored are added. With stored 100 and 200
                    /// and entered 200 and 300, 100 is deleted, 200 kept and 300 added. Nothing
                    /// happens in NotAllowed mode.
                    /// </summary>
                    protected override void UpdateEntryEvent(DataTransaction transaction, EntryEvent entryEvent)
                    {
                        if (entryMasterControl.view.ParentView.ModifySiCard != ModifySiCardType.NotAllowed)
                        {
                            List<int> newCardNumbersAsList = new List<int>();
                            for (int i = 0; i < entryMasterControl.view.ParentView.NumCardsForModify; i++)
                            {
                                // Empty slots give a null Value and are skipped, so clearing a
                                // slot removes that card.
                                if (newCardNumbers[i].Value != null)
                                {
                                    newCardNumbersAsList.Add(newCardNumbers[i].Value.Value);
                                }
                            }

                            // Remove any old SI-Cards that need kicking out
                            foreach (SiCard siCard in entryEvent.SiCards)
                            {
                                if (!newCardNumbersAsList.Contains(siCard.CardNumber))
                                {
                                    // Deletion happens before any additions, using the full stored
                                    // list.
                                    siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
                                }
                            }

                            foreach (int cardNumber in newCardNumbersAsList)
                            {
                                bool alreadyInList = false;
                                foreach (SiCard siCard in entryEvent.SiCards)
                                {
                                    if (siCard.CardNumber == cardNumber)
                                    {
                                        alreadyInList = true;
                                        break;
                                    }
                                }
                                if (!alreadyInList)
                                {
                                    // Called before the new card is created and saved, passing the
                                    // number being added.
                                    RemoveCardNumberFromOtherEntriesInTeam(transaction, entryEvent, cardNumber);

                                    SiCard siCard = new SiCard(entryEvent, cardNumber);
                                    // Under SpecificCompetitor allocation the new card is tied to
                                    // the entry's first competitor.
                                    if (entryEvent.RelayTeam.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                                    {
                                        siCard.Competitor = entryEvent.Entry.Competitors[0];
                                    }
                                    siCard.Save(transaction, false, false);
                                    // Run after the save, so the card already exists within the
                                    // transaction.
                                    siCard.FindDownloads(transaction);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
