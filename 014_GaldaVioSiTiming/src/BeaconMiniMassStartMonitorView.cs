/*
 * Provides three Windows form pieces for timing events: a monitor view that lists beacon mini mass
 * start punch waves for a chosen control master, a control that edits an event's bib number type
 * settings including a list of named colours, and an input for a single bib number and colour. The
 * monitor view fills its drop-down and grid headings in OpenViewShowData and rebuilds its rows in
 * Refresh, which the auto refresh controller calls. BibNumberTypeControl builds and reads a
 * BibNumberTypeConfig. BibNumberControl reads one through a delegate its owner supplies and checks
 * entered bib numbers against it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.Base;
namespace GaldaVio.SiTiming
{
    /// <summary>
    /// The view is only offered for events that have a beacon mini mass start control master (see
    /// CanShowView), and the grid stays empty until a control master is picked.
    /// </summary>
    public class BeaconMiniMassStartMonitorView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Lists only control masters that have a BeaconMiniMassStartWindow. Refresh builds no rows
        /// unless a value is selected here.
        /// </summary>
        DropDownList<ControlMaster> sprinterMaster;
        CheckBox showDeleted;
        /// <summary>
        /// Its Refresh delegate is this view's Refresh, so the grid is rebuilt by this controller
        /// rather than by the drop-down or the checkbox.
        /// </summary>
        AutoRefreshController refresh;
        /// <summary>
        /// Six columns addressed by index in Refresh: 0 wave time, 1 punch time, 2 bib number, 3
        /// SI-Card, 4 name, 5 class.
        /// </summary>
        GridNoData waves;

        public BeaconMiniMassStartMonitorView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            sprinterMaster = new DropDownList<ControlMaster>(this);
            sprinterMaster.Label = "Control Master";
            LayoutPanel panel = new LayoutPanel(this, true);
            showDeleted = new CheckBox(panel);
            showDeleted.Text = "Show Deleted?";
            refresh = new AutoRefreshController(panel, false, false);
            refresh.SetRange(1, 1, 15, 1);
            refresh.Refresh = new AutoRefreshController.RefreshDelegate(Refresh);

            waves = new GridNoData(this, 6);
            // Six widths, one per column given to the grid above; the two counts must stay in
            // step.
            waves.setColumnWidths(new int[] { 100, 100, 60, 80, 150, 100 });
        }


        public override string GetName()
        {
            return "Beacon MMS Monitor";
        }

        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();

            // Even when the base view allows showing, the view is hidden for events without a
            // beacon mini mass start control master.
            if (!DataTableCacheGet.Event.HasControlMasterBeaconMMS)
            {
                ret = false;
            }
            return ret;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event evt = DataTableCacheGet.Event;

            List<ControlMaster> controlMasters = new List<ControlMaster>();
            // Only control masters with a BeaconMiniMassStartWindow are offered, so a master
            // without one can never reach Refresh.
            foreach (ControlMaster controlMaster in evt.ControlMasters)
            {
                if (controlMaster.BeaconMiniMassStartWindow != null)
                {
                    controlMasters.Add(controlMaster);
                }
            }

            // With exactly one candidate the drop-down picks it on clear, so the grid can fill
            // without user action. With zero or several candidates a blank option is added and
            // nothing shows until the user chooses.
            sprinterMaster.BlankMode = (controlMasters.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption);
            sprinterMaster.SetDataDirect(controlMasters.ToArray());

            // The third heading comes from the event's bib number label, so it follows the event's
            // bib configuration.
            waves.SetTitles(new string[] { "Wave Time", "Punch Time", SiCard.BibNumberTypeLabel(evt, false), "SI-Card", "Name", "Class" });
            // Column 2 (bib) is hidden when bib numbers don't apply to the event, though Refresh
            // still fills it.
            waves.setColumnHide(2, !evt.BibNumberApplies(false));
        }

        /// <summary>
        /// Rebuilds every row from scratch on each call. fromTimer is not used, and the method
        /// always returns false.
        /// </summary>
        bool Refresh(bool fromTimer)
        {
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();

            if (sprinterMaster.ValueSelected)
            {
                Event evt = DataTableCacheGet.Event;

                NonDownloadPunch.PunchWave[] punchWaves = NonDownloadPunch.GetBeaconMiniMassStartWaves(sprinterMaster.Value, showDeleted.Value, null);

                // Reverses the order in which the waves were returned, so the grid lists them last
                // to first.
                Array.Reverse(punchWaves);

                // Shading alternates per wave, not per row, so all punches in one wave share a
                // background. With waves A, B, C after reversing, A and C are shaded and B is not.
                bool odd = false;
                foreach (NonDownloadPunch.PunchWave punchWave in punchWaves)
                {
                    odd = !odd;

                    Color? backColour = null;
                    if (odd)
                    {
                        backColour = WinApplication.BackColourDisabled;
                    }

                    // Punches inside a wave are also walked from last to first, matching the
                    // reversed wave order.
                    for (int punchIndex = punchWave.PunchesInWave.Length - 1; punchIndex >= 0; punchIndex--)
                    {
                        NonDownloadPunch nonDownloadPunch = punchWave.PunchesInWave[punchIndex];

                        Color punchColour = PunchDataHelper.StatusColour(nonDownloadPunch.PunchStatus);

                        GridCell[] line = new GridCell[waves.getColumnCount()];

                        // Only waves of two or more punches show a wave time, taken from the
                        // wave's first punch and repeated on each of its rows. For example, a
                        // three-punch wave shows punch 0's time on all three rows, while a
                        // single-punch wave leaves the column blank.
                        if (punchWave.PunchesInWave.Length >= 2)
                        {
                            line[0] = new GridCell(evt.FormatTimespanTimeOfDay(TimeFormatType.Display, punchWave.PunchesInWave[0].CalculatedTimeOfDay), punchColour, backColour, null, null);
                        }
                        else
                        {
                            line[0] = GridCell.Empty;
                        }
                        // A punch without a calculated time of day gets a blank cell rather than a
                        // formatted empty value.
                        if (nonDownloadPunch.CalculatedTimeOfDay.HasValue)
                        {
                            line[1] = new GridCell(evt.FormatTimespanTimeOfDay(TimeFormatType.Display, nonDownloadPunch.CalculatedTimeOfDay), punchColour, backColour, null, null);
                        }
                        else
                        {
                            line[1] = GridCell.Empty;
                        }
                        // The card number is shown for every punch, even when no matching card
                        // record is found below.
                        line[3] = new GridCell(nonDownloadPunch.CardNumber.ToString(), punchColour, backColour, null, null);

                        // When the wave has no card record for this punch, the bib, name and class
                        // cells are left blank.
                        SiCardNonDownloadPunch siCardNonDownloadPunch = punchWave.GetSiCardNonDownloadPunch(nonDownloadPunch);

                        if (siCardNonDownloadPunch == null)
                        {
                            line[2] = GridCell.Empty;
                            line[4] = GridCell.Empty;
                            line[5] = GridCell.Empty;
                        }
                        else
                        {
                            line[2] = Application.GridCellDisplayBibNumber(siCardNonDownloadPunch.SiCard.BibNumberForDisplay(false), punchColour, backColour);
                            line[4] = new GridCell(siCardNonDownloadPunch.SiCard.EntryEvent.Entry.NameForDisplay, punchColour, backColour, null, null);
                            // An entry may have no class, so the class cell falls back to blank.
                            if (siCardNonDownloadPunch.SiCard.EntryEvent.Class != null)
                            {
                                line[5] = new GridCell(siCardNonDownloadPunch.SiCard.EntryEvent.Class.Name, punchColour, backColour, null, null);
                            }
                            else
                            {
                                line[5] = GridCell.Empty;
                            }
                        }

                        rows.Add(new GridNoData.GridNoDataRow(line));
                    }
                }
            }

            // Runs even when nothing is selected, so clearing the drop-down also empties the grid.
            waves.SetData(rows.ToArray());

            return false;
        }
    }

    /// <summary>
    /// Edits a BibNumberTypeConfig. The use checkbox decides whether one exists at all (Value is
    /// null when it is off). Colour rows are pooled: removing a row only deactivates it, and
    /// inactive rows can be reused.
    /// </summary>
    public class BibNumberTypeControl<T> where T : DataTableCacheGetSingleton
    {
        View<SiTiming, SiTimingDatabase, T> view;
        /// <summary>
        /// Holds the config last passed to the Value setter. Validate compares against it so that
        /// existing data is only checked for rules being newly switched on.
        /// </summary>
        BibNumberTypeConfig bibNumberTypeConfig;

        LayoutPanel panel;
        CheckBox useBibNumbers;
        TextBoxText label;
        CheckBox numeric;
        CheckBox unique;
        CheckBox required;
        CheckBox hideForPublic;
        TextBoxText shortLabel;
        LayoutPanel colourPanel;
        /// <summary>
        /// Every ColourRow ever created, active or not. Each ColourRow adds itself here in its
        /// constructor.
        /// </summary>
        List<ColourRow> colourRows;
        Button addColour;

        Label blankRow;

        /// <summary>
        /// Outer visibility set by the owner, combined in Configure with the use checkbox.
        /// </summary>
        private bool visible = true;

        public BibNumberTypeControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase)
        {
            this.view = view;

            panel = new LayoutPanel(layoutBase, false);
            useBibNumbers = new CheckBox(panel);
            // Ticking or unticking re-runs Configure so the detail fields appear or hide
            // immediately.
            useBibNumbers.ChangeDelegate = new CheckBox.CheckBoxChangeDelegate(ChangeUseBibNumbers);
            label = new TextBoxText(panel);
            label.Label = "Label";
            numeric = new CheckBox(panel);
            numeric.Text = "Numeric only?";
            unique = new CheckBox(panel);
            unique.Text = "Ensure unique?";
            required = new CheckBox(panel);
            required.Text = "Compulsory?";
            hideForPublic = new CheckBox(panel);
            hideForPublic.Text = "Hide from Public?";
            // Changing this re-runs Configure, because the short public label is hidden while
            // hide-from-public is ticked.
            hideForPublic.ChangeDelegate = new CheckBox.CheckBoxChangeDelegate(ChangeHideForPublic);
            shortLabel = new TextBoxText(panel);
            shortLabel.Label = "Short Public Label";
            shortLabel.Required = false;
            colourPanel = new LayoutPanel(panel, false);
            colourRows = new List<ColourRow>();
            addColour = new Button(panel);
            addColour.Text = "Add Colour";
            addColour.SetImage("Plus.gif");
            addColour.ClickDelegate = new Button.ButtonClickDelegate(AddColour);

            blankRow = new Label(layoutBase);
        }

        void ChangeUseBibNumbers()
        {
            Configure();
        }

        void ChangeHideForPublic()
        {
            Configure();
        }

        void AddColour()
        {
            // Reuses an inactive row when NextAvailableColourRow finds one, otherwise a new row is
            // created, and then it is made active.
            NextAvailableColourRow().Active = true;
        }

        public BibNumberTypeConfig Value
        {
            get
            {
                // When bib numbers are switched off, no config is returned, whatever the hidden
                // fields still hold.
                if (!useBibNumbers.Value)
                {
                    return null;
                }
                BibNumberTypeConfig ret = new BibNumberTypeConfig();

                ret.Label = label.Value;
                ret.Numeric = numeric.Value;
                ret.Unique = unique.Value;
                ret.Required = required.Value;
                ret.HideForPublic = hideForPublic.Value;
                ret.ShortLabel = shortLabel.Value;

                List<BibNumberTypeConfigColour> colour = new List<BibNumberTypeConfigColour>();

                // Only active rows count; rows removed by the user stay in colourRows but are
                // skipped here.
                foreach (ColourRow colourRow in colourRows)
                {
                    if (colourRow.Active)
                    {
                        colour.Add(colourRow.Value);
                    }
                }

                // With no active colours, ret.Colour is left unset rather than set to an empty
                // array.
                if (colour.Count > 0)
                {
                    BibNumberTypeConfigColour[] colourArray = colour.ToArray();
                    // Colours are sorted by name, so input order doesn't matter. For example, rows
                    // Red, Blue give Blue, Red.
                    Array.Sort<BibNumberTypeConfigColour>(colourArray, (x, y) => x.Name.CompareTo(y.Name));
                    ret.Colour = colourArray;
                }

                return ret;
            }

            set
            {
                // Kept for Validate, so it can tell which rules are newly switched on compared to
                // the loaded config.
                bibNumberTypeConfig = value;

                // All rows are deactivated first, so colours from a previous config don't survive
                // a reload.
                foreach (ColourRow colourRow in colourRows)
                {
                    colourRow.Active = false;
                }

                // When value is null the other fields keep their old contents but are hidden by
                // Configure.
                useBibNumbers.Value = (value != null);

                if (value != null)
                {
                    label.Value = value.Label;
                    numeric.Value = value.Numeric;
                    unique.Value = value.Unique;
                    required.Value = value.Required;
                    hideForPublic.Value = value.HideForPublic;
                    shortLabel.Value = value.ShortLabel;
                    if (value.Colour != null)
                    {
                        foreach (BibNumberTypeConfigColour colour in value.Colour)
                        {
                            // Each configured colour takes the next free row, creating rows as
                            // needed.
                            ColourRow availableColourRow = NextAvailableColourRow();
                            availableColourRow.Active = true;
                            availableColourRow.Value = colour;
                        }
                    }
                }

                // Syncs field visibility with the newly set checkbox state, since setting the
                // value may not fire ChangeDelegate.
                Configure();
            }
        }


        /// <summary>
        /// Returns the last row only when it is inactive, otherwise a new row. An active row resets
        /// the candidate, so inactive rows before an active one are never reused. For example,
        /// [active, inactive, inactive] returns the third row, while [inactive, active] creates a
        /// new one. A new row starts inactive.
        /// </summary>
        private ColourRow NextAvailableColourRow()
        {
            ColourRow availableColourRow = null;
            foreach (ColourRow colourRow in colourRows)
            {
                if (!colourRow.Active)
                {
                    availableColourRow = colourRow;
                }
                else
                {
                    availableColourRow = null;
                }
            }

            if (availableColourRow == null)
            {
                availableColourRow = new ColourRow(this);
            }

            return availableColourRow;
        }

        public string LabelPart
        {
            set
            {
                // With "Race" the checkbox reads "Use Race Bib Numbers?".
                useBibNumbers.Text = String.Format("Use {0} Bib Numbers?", value);
            }
        }

        public bool Visible
        {
            set
            {
                visible = value;
                Configure();
            }
        }

        private void Configure()
        {
            // Every detail field below is shown only when the control is visible and the use
            // checkbox is ticked.
            useBibNumbers.Visible = visible;

            panel.Border = visible && useBibNumbers.Value;

            label.Visible = visible && useBibNumbers.Value;
            // The label is required only while shown, so a hidden label can't block validation.
            label.Required = visible && useBibNumbers.Value;
            numeric.Visible = visible && useBibNumbers.Value;
            unique.Visible = visible && useBibNumbers.Value;
            required.Visible = visible && useBibNumbers.Value;
            unique.Visible = visible && useBibNumbers.Value;
            hideForPublic.Visible = visible && useBibNumbers.Value;
            // The short label is also hidden when the number is hidden from the public.
            shortLabel.Visible = visible && useBibNumbers.Value && !hideForPublic.Value;
            foreach (ColourRow colourRow in colourRows)
            {
                // Each row then combines this with its own active flag.
                colourRow.Visible = visible && useBibNumbers.Value;
            }
            addColour.Visible = visible && useBibNumbers.Value;
        }

        /// <summary>
        /// Checks nothing when bib numbers are off. Otherwise colour duplicates are always checked.
        /// Numeric, unique and compulsory are checked against existing data only when switched on
        /// now but not in the loaded config; a null loaded config counts as all off. All checks run
        /// so that every error is marked at once.
        /// </summary>
        public bool Validate(BibNumberTypeValidatorBase validator)
        {
            bool ret = true;

            if (useBibNumbers.Value)
            {
                if (!ColourRow.Validate(this))
                {
                    ret = false;
                }

                if (numeric.Value)
                {
                    // For example, if the loaded config was already numeric and the box stays
                    // ticked, existing bib numbers are not rechecked.
                    if (bibNumberTypeConfig == null || !bibNumberTypeConfig.Numeric)
                    {
                        if (validator.AnyNonNumericBibNumbers())
                        {
                            numeric.ValidationError = "You cannot change the event to use numberic bib numbers as non-numeric bib numbers exist.";
                            ret = false;
                        }
                    }
                }

                if (unique.Value)
                {
                    if (bibNumberTypeConfig == null || !bibNumberTypeConfig.Unique)
                    {
                        if (validator.AnyDuplicateBibNumbers())
                        {
                            unique.ValidationError = "You cannot change the event to use unique bib numbers as duplicates exist.";
                            ret = false;
                        }
                    }
                }

                if (required.Value)
                {
                    if (bibNumberTypeConfig == null || !bibNumberTypeConfig.Required)
                    {
                        if (validator.AnyEntriesWithoutBibNumber())
                        {
                            required.ValidationError = "You cannot change the event to use compulsory bib numbers as there are entries without them.";
                            ret = false;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// One row of a colour name, a colour picker and a remove button, placed in the owner's
        /// colourPanel and registered in its colourRows.
        /// </summary>
        class ColourRow : LayoutPanel
        {
            /// <summary>
            /// Across active rows only, the second and later occurrences of a name or colour are
            /// marked as duplicates. Empty names are not compared. For example, names Red, Blue,
            /// Red flag only the third row.
            /// </summary>
            public static bool Validate(BibNumberTypeControl<T> bibNumberTypeControl)
            {
                bool ret = true;

                List<string> usedNames = new List<string>();
                List<int> usedValues = new List<int>();
                foreach (ColourRow colourRow in bibNumberTypeControl.colourRows)
                {
                    if (colourRow.Active)
                    {
                        if (!String.IsNullOrEmpty(colourRow.name.Value))
                        {
                            if (!usedNames.Contains(colourRow.name.Value))
                            {
                                usedNames.Add(colourRow.name.Value);
                            }
                            else
                            {
                                colourRow.name.ValidationError = "This is a duplicate.";
                                ret = false;
                            }
                        }
                        if (colourRow.colour.Value != null)
                        {
                            // Colours are compared as ARGB integers, so two Color values with the
                            // same components count as duplicates.
                            int colour = colourRow.colour.Value.Value.ToArgb();
                            if (!usedValues.Contains(colour))
                            {
                                usedValues.Add(colour);
                            }
                            else
                            {
                                colourRow.colour.ValidationError = "This is a duplicate.";
                                ret = false;
                            }
                        }
                    }
                }

                return ret;
            }


            /// <summary>
            /// Rows start inactive: hidden, not required, and ignored by Value and Validate.
            /// </summary>
            bool active = false;
            TextBoxText name;
            TextBoxBrowseColour colour;
            Button removeColour;

            private bool visible = true;

            public ColourRow(BibNumberTypeControl<T> bibNumberTypeControl)
                : base(bibNumberTypeControl.colourPanel, true)
            {
                bibNumberTypeControl.colourRows.Add(this);

                name = new TextBoxText(this);
                name.Length = 20;
                colour = new TextBoxBrowseColour(this);
                removeColour = new Button(this);
                removeColour.Text = "Remove Colour";
                removeColour.SetImage("Minus.gif");
                removeColour.ClickDelegate = new Button.ButtonClickDelegate(RemoveColour);
            }

            void RemoveColour()
            {
                // Deactivating keeps the row and its field contents in the pool for reuse.
                Active = false;
            }

            public bool Active
            {
                get
                {
                    return active;
                }

                set
                {
                    active = value;
                    Configure();
                }
            }

            public BibNumberTypeConfigColour Value
            {
                get
                {
                    // Inactive rows report no colour. An active row needs a picked colour, which
                    // Configure makes required.
                    if (!active)
                    {
                        return null;
                    }

                    // The colour is stored as its ARGB integer, the same form Validate compares.
                    return new BibNumberTypeConfigColour() { Name = name.Value, Value = colour.Value.Value.ToArgb() };
                }

                set
                {
                    if (value == null)
                    {
                        // A null value clears both fields.
                        name.Value = null;
                        colour.Value = null;
                    }
                    else
                    {
                        name.Value = value.Name;
                        // The stored integer is turned back into a Color with FromArgb, the
                        // reverse of the getter.
                        colour.Value = Color.FromArgb(value.Value);
                    }
                }
            }

            public bool Visible
            {
                set
                {
                    visible = value;
                    Configure();
                }
            }

            private void Configure()
            {
                // Fields are required only while both visible and active, so hidden or removed
                // rows don't block validation.
                name.Visible = visible && active;
                name.Required = visible && active;
                colour.Visible = visible && active;
                colour.Required = visible && active;
                removeColour.Visible = visible && active;
            }
        }
    }

    /// <summary>
    /// Input for one bib number and optional colour. The config is fetched through
    /// getBibNumberTypeConfig and cached by Configure. Value and Validate use the cached copy, so
    /// Configure must run before them.
    /// </summary>
    public class BibNumberControl<T> where T : DataTableCacheGetSingleton
    {
        public delegate BibNumberTypeConfig GetBibNumberTypeConfigDelegate();

        GetBibNumberTypeConfigDelegate getBibNumberTypeConfig;
        /// <summary>
        /// Cached config. While it is null, Value returns NoBib and Validate passes.
        /// </summary>
        BibNumberTypeConfig bibNumberTypeConfig;

        TextBoxText number;
        DropDownList<Color> colour;

        /// <summary>
        /// Optional handler the owner can set at any time. ExitNumber forwards to it.
        /// </summary>
        TextBox.TextBoxFocusDelegate exitDelegate;

        private bool enabled = true;

        public BibNumberControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase, GetBibNumberTypeConfigDelegate getBibNumberTypeConfig)
        {
            this.getBibNumberTypeConfig = getBibNumberTypeConfig;

            // Registers ReloadData with the view's transaction reload, so a change to the config
            // is caught when data is reloaded.
            view.AddTransactionReloadData(new View.ReloadDataDelegate(ReloadData));

            LayoutPanel panel = new LayoutPanel(layoutBase, true);

            number = new TextBoxText(panel);
            number.Length = 10;
            number.Required = false;
            number.ExitDelegate = ExitNumber;

            colour = new DropDownList<Color>(panel);
            colour.BlankMode = DropDownListBlankMode.AddBlankOption;
            colour.Required = false;
            // Colours come from the cached config, so the list depends on what Configure last
            // fetched.
            colour.GetData = new DropDownList<Color>.GetDataDelegate(GetColourData);
        }

        public TextBox.TextBoxFocusDelegate ExitDelegate
        {
            set
            {
                exitDelegate = value;
            }
        }
        void ExitNumber(TextBox textBox)
        {
            if (exitDelegate != null)
            {
                exitDelegate(textBox);
            }
        }

        public void Configure()
        {
            // Fetching the config must come before RefreshData, because GetColourData reads the
            // cached field.
            bibNumberTypeConfig = getBibNumberTypeConfig();
            colour.RefreshData();

            // The colour list shows only when the config has colours. For example, label "Bib"
            // with colours becomes "Bib/Colour", and without colours stays "Bib".
            colour.Visible = (colour.Data.Length > 0);
            number.Visible = (bibNumberTypeConfig != null);
            if (bibNumberTypeConfig != null)
            {
                number.Label = bibNumberTypeConfig.Label + (colour.Data.Length > 0 ? "/Colour" : String.Empty);
            }
        }

        void ReloadData()
        {
            // Compares the old cached config and the newly fetched one through their XML
            // serialisations, so any difference in any property counts as a change.
            BibNumberTypeConfig bibNumberTypeConfigNew = getBibNumberTypeConfig();
            string bibNumberTypeConfigStringOld = XmlSerialisationHelper.Serialise<BibNumberTypeConfig>(bibNumberTypeConfig);
            string bibNumberTypeConfigStringNew = XmlSerialisationHelper.Serialise<BibNumberTypeConfig>(bibNumberTypeConfigNew);
            if (bibNumberTypeConfigStringNew != bibNumberTypeConfigStringOld)
            {
                // Throws when the config differs from the cached one, so the reload does not go on
                // with a config the control was not set up for.
                throw new InvalidOperationException("Bib number type configuration has changed!");
            }
            bibNumberTypeConfig = bibNumberTypeConfigNew;
        }

        DropDownList<Color>.DropDownListData[] GetColourData()
        {
            List<DropDownList<Color>.DropDownListData> colourData = new List<DropDownList<Color>.DropDownListData>();

            // With no config or no colours the list is empty, and Configure then hides the
            // drop-down.
            if (bibNumberTypeConfig != null && bibNumberTypeConfig.Colour != null)
            {
                foreach (BibNumberTypeConfigColour colour in bibNumberTypeConfig.Colour)
                {
                    colourData.Add(new DropDownList<Color>.DropDownListData(colour.Name, Color.FromArgb(colour.Value)));
                }
            }

            return colourData.ToArray();
        }

        public bool GotConfig
        {
            get
            {
                return bibNumberTypeConfig != null;
            }
        }

        public BibNumberAndColour Value
        {
            get
            {
                // Without a config the input is treated as having no bib at all, whatever the
                // hidden text box holds.
                if (bibNumberTypeConfig == null)
                {
                    return BibNumberAndColour.NoBib;
                }
                else
                {
                    Color? bibNumberColour = null;
                    // The colour is included only when one is picked; the blank option gives a
                    // null colour.
                    if (colour.ValueSelected)
                    {
                        bibNumberColour = colour.Value;
                    }

                    return new BibNumberAndColour(number.Value, bibNumberColour);
                }
            }

            set
            {
                // The number is written even when no config is cached. A null colour clears the
                // drop-down.
                number.Value = value.Number;
                if (value.Colour != null)
                {
                    colour.Value = value.Colour.Value;
                }
                else
                {
                    colour.Clear();
                }
            }
        }

        public bool Validate(BibNumberTypeValidatorBase validator, BibNumberTable existing)
        {
            bool ret = true;

            // Without a config nothing is checked. Otherwise any error from ValidateBibNumberFull,
            // including colour errors, is shown on the number box.
            if (bibNumberTypeConfig != null)
            {
                string validationError = BibNumberTable.ValidateBibNumberFull(bibNumberTypeConfig, validator, Value, existing);
                if (!String.IsNullOrEmpty(validationError))
                {
                    number.ValidationError = validationError;
                    ret = false;
                }
            }

            return ret;
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // Enables or disables both inputs together.
                enabled = value;

                number.Enabled = value;
                colour.Enabled = value;
            }
        }
    }
}
