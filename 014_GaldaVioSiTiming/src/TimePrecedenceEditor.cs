/*
 * Builds and runs a table-like editor in which each row picks one time precedence source plus the
 * fields that source needs, such as a start time, wave and punch window for Mini-Mass rows. Row
 * objects are created on demand and never removed; rows are switched on and off instead, and the
 * active ones always form an unbroken run from index zero. Add, Remove, Swap and the Value setter
 * only change which rows are active and what values they hold, and then ConfigureAll recomputes
 * which titles, fields, placeholders and buttons are visible across all rows. The Value property
 * converts between the flat row list and the stored array, in which all Mini-Mass waves are merged
 * into one entry, and Validate checks the rows in order against each other and against the control
 * kind.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CourseControlConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// A way of editing time precedence (used in Mass and Mini-Mass Start screens, and for the Course Control configuration).
    /// </summary>
    /// <typeparam name="T"> The object type for the current event, course control, etc.. </typeparam>
    public class TimePrecedenceEditor<T> where T : DataTableCacheGetEvent
    {
        /// <summary>
        /// Supplies the application for error messages, the redraw wrapper and the current event,
        /// which sets the allowed sources and the time formats.
        /// </summary>
        private View<SiTiming, SiTimingDatabase, T> view;

        /// <summary>
        /// Vertical panel holding the title row, the rows panel and the editor-level Add button;
        /// its border is switched on only when more than one row is active.
        /// </summary>
        private LayoutPanel editorPanel;

        /// <summary>
        /// Header labels in a fixed order; ConfigureAll chooses each one's visibility by its index,
        /// so the index-to-column mapping there must match this array.
        /// </summary>
        private Label[] titles;

        private LayoutPanel controlsPanel;

        /// <summary>
        /// Every row object ever created, indexed by each row's controlPtr; inactive rows stay in
        /// the list so Add can reuse them.
        /// </summary>
        private List<TimePrecedenceControl> controls;

        private Button add;

        /// <summary>
        /// When false, ConfigureAll hides every title, field and button, and the rows' source
        /// dropdowns lose no state.
        /// </summary>
        private bool visible = true;

        /// <summary>
        /// Construct a Time Precedence Editor
        /// </summary>
        /// <param name="view"></param>
        public TimePrecedenceEditor(View<SiTiming, SiTimingDatabase, T> view)
        {
            this.view = view;

            // Each LayoutPanel here is built with a parent and a flag; the title row and each row
            // panel pass true, and the outer and rows panels pass false.
            editorPanel = new LayoutPanel(view, false);

            LayoutPanel titleControlsPanel = new LayoutPanel(editorPanel, true);
                // Ten header slots are made, although only the first six are given text here.
                titles = new Label[10];
                for (int x = 0; x < titles.Length; x++) titles[x] = new Label(titleControlsPanel);

                titles[0].Text = "Time Precedence";
                titles[1].Text = "Takes Priority";
                titles[2].Text = "Start Time";
                titles[3].Text = "Wave Name";
                titles[4].Text = "Punch Window From";
                titles[5].Text = "Punch Window To";


            // Row panels are added to this panel by the TimePrecedenceControl constructor.
            controlsPanel = new LayoutPanel(editorPanel, false);

            controls = new List<TimePrecedenceControl>();

            // Editor-level Add button, shown by ConfigureAll when no row or more than one row is
            // active; with exactly one row active, that row's own Add button is shown instead.
            add = new Button(editorPanel);
                add.Text = "Add";
                add.SetImage("Plus.gif");
                add.ClickDelegate = Add;
        }

        /// <summary>
        /// Moves a row by exchanging values with its neighbour, so the row objects keep their
        /// positions and controlPtr indexes; up means towards index zero.
        /// </summary>
        private void Swap(int controlPtr, bool up)
        {
            // Row zero has no neighbour above.
            if (up && controlPtr == 0)
            {
                view.Application.ShowError("Cannot move up any more.");
                return;
            }

            // Moving down is refused for the last row object or when the next row is inactive, so
            // a value can never be swapped into an inactive row.
            if (!up)
                if (controlPtr == controls.Count - 1 || !controls[controlPtr + 1].Active)
                {
                    view.Application.ShowError("Cannot move down any more.");
                    return;
                }

            // Example: controlPtr 2 moving up exchanges values with row 1, and moving down
            // exchanges them with row 3.
            int switchDirection = up ? -1 : 1;

            CourseControlTimePrecedence temp = controls[controlPtr].Value;
            controls[controlPtr].Value = controls[controlPtr + switchDirection].Value;
            controls[controlPtr + switchDirection].Value = temp;
        }

        /// <summary>
        /// Removes a row by shifting every later active value up by one and deactivating the last
        /// active row, which keeps the active rows contiguous from index zero.
        /// </summary>
        private void Remove(int controlPtrToRemove)
        {
            view.RedrawSmoothly(delegate {
            // Example: with rows 0, 1 and 2 active, removing row 0 copies row 1 into row 0 and row
            // 2 into row 1, then deactivates row 2 because row 3 is missing or inactive.
            for (int x = controlPtrToRemove; x < controls.Count; x++)
                if (x < controls.Count - 1 && controls[x + 1].Active)
                    controls[x].Value = controls[x + 1].Value;
                else
                {
                    controls[x].Active = false;
                    break;
                }

            // Deactivating a row and shifting values change which columns are needed, so
            // visibility is recomputed inside the same smooth redraw.
            TimePrecedenceControl.ConfigureAll(this);
			});
        }

        /// <summary>
        /// Activates the first inactive row, or builds a new one when all are active; since active
        /// rows are contiguous, the reused row sits just after the last active one.
        /// </summary>
        private void Add()
        {
            view.RedrawSmoothly(delegate {
            TimePrecedenceControl nextControl = null;

            foreach (TimePrecedenceControl control in controls)
                if (!control.Active)
                {
                    nextControl = control;
                    break;
                }

            if (nextControl == null)
                nextControl = new TimePrecedenceControl(this);

            // Activating loads the allowed sources and time formats before the row becomes
            // visible.
            nextControl.Active = true;

            TimePrecedenceControl.ConfigureAll(this);
			});
        }

        /// <summary>
        /// Get or set the value of this editor.
        /// </summary>
        public CourseControlTimePrecedence[] Value
        {
            // Builds the stored array from the active rows in order; every Mini-Mass row is folded
            // into the first Mini-Mass entry, which keeps that entry's position in the list.
            get
            {
                List<CourseControlTimePrecedence> controlTimePrecedences = new List<CourseControlTimePrecedence>();

                CourseControlTimePrecedence miniMassStartTop = null;
                List<CourseControlTimePrecedenceMiniMassStart> miniMassStarts = new List<CourseControlTimePrecedenceMiniMassStart>();

                foreach (TimePrecedenceControl control in controls)
                    if (control.Active)
                    {
                        // The row builds a fresh object on each read, so changing the merged entry
                        // below does not alter the row itself.
                        CourseControlTimePrecedence controlTimePrecedence = control.Value;

                        if (controlTimePrecedence.Source != TimePrecedence.MiniMass)
                            controlTimePrecedences.Add(controlTimePrecedence);
                        else
                        {
                            // The first Mini-Mass row becomes the merged entry; its own wave is
                            // also gathered on the next line, so no wave is lost.
                            if (miniMassStartTop == null)
                            {
                                controlTimePrecedences.Add(controlTimePrecedence);
                                miniMassStartTop = controlTimePrecedence;
                            }

                            if (controlTimePrecedence.MiniMassStart != null)
                                miniMassStarts.AddRange(controlTimePrecedence.MiniMassStart);
                        }
                    }

                // Example: rows Mass, MiniMass at 10:00 and MiniMass at 09:30 give two entries,
                // Mass and one MiniMass whose waves are sorted to 09:30 then 10:00.
                if (miniMassStartTop != null && miniMassStarts.Count > 0)
                {
                    CourseControlTimePrecedenceMiniMassStart[] sorted =
                        miniMassStarts.ToArray();

                    // Waves are put in start time order by CommonFunctions.CompareTimes, whatever
                    // order the rows were in.
                    Array.Sort(sorted, delegate(CourseControlTimePrecedenceMiniMassStart x,
                                                CourseControlTimePrecedenceMiniMassStart y) {
                          return CommonFunctions.CompareTimes(x.MassStartTime, y.MassStartTime, false);
                      });

                    miniMassStartTop.MiniMassStart = sorted;
                }

                return controlTimePrecedences.ToArray();
            }

            // Loads an array into the rows, reusing existing row objects and creating more only
            // when the array needs more rows than exist.
            set
            {
                // A null array deactivates every row, leaving zero active rows, which ValidateAll
                // later reports as an error.
                if (value == null)
                {
                    foreach (TimePrecedenceControl control in controls)
                        control.Active = false;
                }
                else
                {
                    List<CourseControlTimePrecedence> controlTimePrecedences =
                        new List<CourseControlTimePrecedence>();

                    // Each Mini-Mass entry holding waves is split into one row per wave, reversing
                    // the merge in the getter; a Mini-Mass entry without waves, and every other
                    // source, maps to a single row.
                    foreach (CourseControlTimePrecedence controlTimePrecedence in value)
                        if (controlTimePrecedence.Source != TimePrecedence.MiniMass ||
                            controlTimePrecedence.MiniMassStart == null ||
                            controlTimePrecedence.MiniMassStart.Length == 0)
                            controlTimePrecedences.Add(controlTimePrecedence);
                        else
                            foreach (CourseControlTimePrecedenceMiniMassStart miniMassStart in
                                controlTimePrecedence.MiniMassStart)
                            {
                                // The split rows start from the helper's default Mini-Mass
                                // precedence, so apart from the one wave they do not copy other
                                // fields of the incoming entry such as its priority.
                                CourseControlTimePrecedence temp =
                                    TimePrecedenceHelper.CreatePrecedence(TimePrecedence.MiniMass);

                                temp.MiniMassStart = new[] {miniMassStart};

                                controlTimePrecedences.Add(temp);
                            }

                    for (int x = 0; x < controlTimePrecedences.Count; x++)
                    {
                        // Rows are grown one at a time, so when x equals the count the new row
                        // lands exactly at index x.
                        if (controls.Count == x)
                            new TimePrecedenceControl(this);

                        // The row is activated before its value is set so the source dropdown
                        // already holds the allowed sources when the stored source is selected.
                        controls[x].Active = true;
                        controls[x].Value = controlTimePrecedences[x];
                    }

                    // Rows left over from a longer earlier value are deactivated, which keeps the
                    // active rows contiguous.
                    for (int x = controlTimePrecedences.Count; x < controls.Count; x++)
                        controls[x].Active = false;
                }

                TimePrecedenceControl.ConfigureAll(this);
            }
        }

        /// <summary>
        /// Validate the input.
        /// </summary>
        /// <param name="controlNumber"></param>
        /// <param name="linear"></param>
        /// <returns>true if still valid, false if error messages to be seen.</returns>
        public bool Validate(int controlNumber, bool linear)
        {
            // Passes through the control number and linear flag, which ValidateAll uses to judge
            // which sources are allowed for this control.
            return TimePrecedenceControl.ValidateAll(this, controlNumber, linear);
        }

        /// <summary>
        /// Show or hide the Editor (if false, ignore all operations afterwards).
        /// </summary>
        public bool Visible
        {
            // Setting only, with no getter; hiding goes through ConfigureAll so every title, field
            // and button follows the flag.
            set
            {
                visible = value;
                TimePrecedenceControl.ConfigureAll(this);
            }
        }

        /// <summary>
        /// One editor row: a source dropdown followed by the fields for that source, each paired
        /// with an empty placeholder label, plus the row's buttons; controlPtr is its fixed
        /// position in the editor's list.
        /// </summary>
        private class TimePrecedenceControl
        {
            private TimePrecedenceEditor<T> editor;

            /// <summary>
            /// Set once at construction to the row's index in editor.controls; priority rules and
            /// Move Up or Move Down enabling depend on it.
            /// </summary>
            private int controlPtr;

            private DropDownList<TimePrecedence> timePrecedenceSource;

            private DropDownList<TimePrecedencePriority> priority;
            private Label priorityPlaceholder;

            private TextBoxTime massStartTime;
            private Label massStartTimePlaceholder;

            private TextBoxText waveName;
            private Label waveNamePlaceholder;

            private TextBoxTime windowFrom;
            private Label windowFromPlaceholder;

            private TextBoxTime windowTo;
            private Label windowToPlaceholder;

            private CheckBox unique;
            private Label uniquePlaceholder;

            private Button remove;

            private Button add;

            private Button moveUp;

            private Button moveDown;

            /// <summary>
            /// Recomputes layout in three passes: tally what the active rows need, decide each
            /// header label, then set every field, placeholder and button in every row.
            /// </summary>
            public static void ConfigureAll(TimePrecedenceEditor<T> editor)
            {
                int countActive = 0;
                int maxActivePtr = -1;
                bool titleBarActive = false;
                bool massStartActive = false;
                bool miniMassStartActive = false;
                bool uniqueActive = false;

                foreach (TimePrecedenceControl control in editor.controls)
                    if (control.Active)
                    {
                        countActive++;
                        // Active rows are contiguous and visited in order, so this ends as the
                        // index of the last active row, or -1 when none is active.
                        maxActivePtr = control.controlPtr;

                        if (control.ShouldShowPriority)
                            titleBarActive = true;

                        if (control.timePrecedenceSource.ValueSelected)
                            switch (control.timePrecedenceSource.Value)
                            {
                                case TimePrecedence.Mass:
                                    massStartActive = true;
                                    break;
                                case TimePrecedence.MiniMass:
                                    miniMassStartActive = true;
                                    break;
                                case TimePrecedence.Allocated:
                                    uniqueActive = true;
                                    break;
                            }
                    }

                // A border is drawn only when more than one row is active.
                editor.editorPanel.Border = countActive > 1;

                for (int x = 0; x < editor.titles.Length; x++)
                {
                    bool visible = false;

                    // The header row appears only when there are several rows or some row needs an
                    // extra column; a single plain row shows no titles.
                    if (editor.visible && (countActive > 1 || titleBarActive || massStartActive || miniMassStartActive))
                        switch (x)
                        {
                            case 0:
                                visible = true;
                                break;
                            // Indexes 1 to 5 match the priority, start time, wave name and two
                            // punch window columns named in the constructor.
                            case 1:
                                visible = titleBarActive;
                                break;
                            case 2:
                                visible = massStartActive || miniMassStartActive;
                                break;
                            case 3:
                            case 4:
                            case 5:
                                visible = miniMassStartActive;
                                break;
                            case 6:
                                visible = uniqueActive;
                                break;
                            case 7:
                                visible = true;
                                break;
                            case 8:
                            case 9:
                                visible = countActive > 1;
                                break;
                        }

                    editor.titles[x].Visible = visible;
                }

                foreach (TimePrecedenceControl control in editor.controls)
                {
                    // The "Time Precedence" heading appears once: in the header row when that row
                    // is shown, otherwise as the dropdown's own label.
                    control.timePrecedenceSource.Label = !editor.titles[0].Visible ? editor.titles[0].Text : string.Empty;
                    control.priority.Visible = editor.visible && control.Active && control.ShouldShowPriority;
                    // A placeholder is shown in a row that lacks the field while some other active
                    // row shows it, standing in for the field in that row's panel.
                    control.priorityPlaceholder.Visible = editor.visible && control.Active && !control.ShouldShowPriority &&
                                                          titleBarActive;
                    control.massStartTime.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected &&
                                                    (control.timePrecedenceSource.Value == TimePrecedence.Mass ||
                                                     control.timePrecedenceSource.Value == TimePrecedence.MiniMass);
                    control.massStartTimePlaceholder.Visible = editor.visible && control.Active && !control.massStartTime.Visible &&
                                                               (massStartActive || miniMassStartActive);
                    control.waveName.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected &&
                                               control.timePrecedenceSource.Value == TimePrecedence.MiniMass;
                    control.waveNamePlaceholder.Visible = editor.visible && control.Active && !(control.timePrecedenceSource.ValueSelected &&
                                                          control.timePrecedenceSource.Value == TimePrecedence.MiniMass) &&
                                                          miniMassStartActive;
                    control.windowFrom.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected &&
                                                 control.timePrecedenceSource.Value == TimePrecedence.MiniMass;
                    control.windowFromPlaceholder.Visible = editor.visible && control.Active && !(control.timePrecedenceSource.ValueSelected &&
                                                            control.timePrecedenceSource.Value == TimePrecedence.MiniMass) &&
                                                            miniMassStartActive;
                    control.windowTo.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected &&
                                               control.timePrecedenceSource.Value == TimePrecedence.MiniMass;
                    control.windowToPlaceholder.Visible = editor.visible && control.Active && !(control.timePrecedenceSource.ValueSelected &&
                                                          control.timePrecedenceSource.Value == TimePrecedence.MiniMass) &&
                                                          miniMassStartActive;
                    control.unique.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected &&
                                             control.timePrecedenceSource.Value == TimePrecedence.Allocated;
                    control.uniquePlaceholder.Visible = editor.visible && control.Active && !(control.timePrecedenceSource.ValueSelected &&
                                                        control.timePrecedenceSource.Value == TimePrecedence.Allocated) &&
                                                        uniqueActive;
                    // Exactly one active row shows its own Add button in place of Remove and the
                    // move buttons.
                    control.add.Visible = editor.visible && control.Active && countActive == 1;
                    control.remove.Visible = editor.visible && control.Active && countActive > 1;
                    control.moveUp.Visible = editor.visible && control.Active && countActive > 1;
                    control.moveDown.Visible = editor.visible && control.Active && countActive > 1;
                    control.moveUp.Enabled = control.controlPtr > 0;
                    // Move Down is enabled only when a later active row exists, which matches the
                    // check in Swap.
                    control.moveDown.Enabled = maxActivePtr > control.controlPtr;
                }

                // With zero rows active this is the only way to add a row; with two or more, it
                // sits below the rows.
                editor.add.Visible = editor.visible && countActive != 1;
            }

            /// <summary>
            /// Return true if all valid else false.
            /// </summary>
            /// <param name="editor"></param>
            /// <param name="controlNumber"></param>
            /// <param name="linear"></param>
            /// <returns></returns>
            public static bool ValidateAll(TimePrecedenceEditor<T> editor, int controlNumber, bool linear)
            {
                // Checks the active rows in order, writing each problem onto the field concerned
                // and continuing, so every error is shown in one pass; returns false if any check
                // failed.
                bool valid = true;

                // Distinct sources in first-seen order; each new source is checked against all of
                // them, not just the one before.
                List<TimePrecedence> soFar = new List<TimePrecedence>();
                // True after any row whose source is not Mini-Mass; a later repeated Mini-Mass row
                // then means the waves were split apart.
                bool miniMassStartGapSoFar = false;
                List<TimeSpan> miniMassStartTimes = new List<TimeSpan>();
                List<TimeSpan?> miniMassStartWindowFromsSoFar = new List<TimeSpan?>();
                List<TimeSpan?> miniMassStartWindowTosSoFar = new List<TimeSpan?>();

                bool atLeastOneActive = false;

                int x;

                foreach (TimePrecedenceControl control in editor.controls)
                    if (control.Active)
                    {
                        atLeastOneActive = true;

                        // Rows with no source selected skip every check below.
                        if (control.timePrecedenceSource.ValueSelected)
                        {
                            if (!soFar.Contains(control.timePrecedenceSource.Value))
                            {
                                foreach (TimePrecedence soFarType in soFar)
                                    if (!TimePrecedenceHelper.SourceValidToFollow(soFarType, control.timePrecedenceSource.Value))
                                    {
                                        control.timePrecedenceSource.ValidationError =
                                            CommonFunctions.FormatEnumName(control.timePrecedenceSource.Value.ToString()) +
                                            " cannot follow " +
                                            CommonFunctions.FormatEnumName(soFarType.ToString()) + ".";
                                        valid = false;
                                    }

                                soFar.Add(control.timePrecedenceSource.Value);
                            }
                            else
                            {
                                // Only Mini-Mass may repeat, since each wave has its own row.
                                if (control.timePrecedenceSource.Value != TimePrecedence.MiniMass)
                                {
                                    control.timePrecedenceSource.ValidationError = "Duplicates not allowed.";
                                    valid = false;
                                }
                                else if (miniMassStartGapSoFar)
                                {
                                    control.timePrecedenceSource.ValidationError = "Mini-Mass Start Waves must all be together.";
                                    valid = false;
                                }
                            }

                            miniMassStartGapSoFar = control.timePrecedenceSource.Value != TimePrecedence.MiniMass;

                            // Start controls accept any source, Finish controls only those the
                            // helper allows there, and all other controls reject sources the
                            // helper marks as Start-only.
                            switch (controlNumber)
                            {
                                case CourseControl.StartControlNumber:
                                    break;

                                case CourseControl.FinishControlNumber:
                                    if (!TimePrecedenceHelper.SourceValidForFinishControl(control.timePrecedenceSource.Value))
                                    {
                                        control.timePrecedenceSource.ValidationError = "This is not valid for a Finish control.";
                                        valid = false;
                                    }
                                    break;

                                default:
                                    if (TimePrecedenceHelper.SourceValidForStartControlOnly(control.timePrecedenceSource.Value))
                                    {
                                        control.timePrecedenceSource.ValidationError = "This is only valid for a Start control.";
                                        valid = false;
                                    }
                                    break;
                            }

                            // Free Order controls, where linear is false, accept only sources for
                            // which SourceRequiringPunch is true.
                            if (!linear && !TimePrecedenceHelper.SourceRequiringPunch(control.timePrecedenceSource.Value))
                            {
                                control.timePrecedenceSource.ValidationError = "This is not valid for a Free Order control.";
                                valid = false;
                            }

                            if (control.timePrecedenceSource.Value == TimePrecedence.MiniMass)
                            {
                                TimeSpan? miniMassStartTime = control.massStartTime.Value;

                                // Start time, duplicate and window checks run only for Mini-Mass
                                // rows with a start time entered; rows without one are not
                                // recorded for later comparisons.
                                if (miniMassStartTime != null)
                                {
                                    if (miniMassStartTimes.Contains((TimeSpan)control.massStartTime.Value))
                                    {
                                        control.massStartTime.ValidationError = "Duplicate Mini-Mass start time";
                                        valid = false;
                                    }
                                    else
                                    {
                                        miniMassStartTimes.Add((TimeSpan)control.massStartTime.Value);

                                        // The new window is compared with every earlier recorded
                                        // window; each overlap puts the error on the Window To
                                        // field.
                                        for (x = 0; x < miniMassStartWindowFromsSoFar.Count; x++)
                                            if (TimePrecedenceHelper.MiniMassStartPunchWindowsOverlap(
                                                miniMassStartWindowFromsSoFar[x],
                                                miniMassStartWindowTosSoFar[x],
                                                control.windowFrom.Value, control.windowTo.Value))
                                            {
                                                control.windowTo.ValidationError = "This window overlaps with a previous one.";
                                                valid = false;
                                            }

                                        // The From and To lists are added together so that index x
                                        // always refers to the same earlier row in both.
                                        miniMassStartWindowFromsSoFar.Add(control.windowFrom.Value);
                                        miniMassStartWindowTosSoFar.Add(control.windowTo.Value);
                                    }
                                }
                            }                          
                        }
                    }

                // Zero active rows is reported on the editor-level Add button, which ConfigureAll
                // shows in that case.
                if (!atLeastOneActive)
                {
                    editor.add.ValidationError = "You must have added at least one Time Precedence.";
                    valid = false;
                }

                return valid;
            }

            /// <summary>
            /// Registers the row in the editor before building its panel, so controlPtr equals the
            /// row's index in controls.
            /// </summary>
            public TimePrecedenceControl(TimePrecedenceEditor<T> editor)
            {
                this.editor = editor;

                // Taken before the Add below, so the first row gets 0.
                controlPtr = editor.controls.Count;

                editor.controls.Add(this);

                LayoutPanel panel = new LayoutPanel(editor.controlsPanel, true);

                timePrecedenceSource = new DropDownList<TimePrecedence>(panel);
                    timePrecedenceSource.ChangeDelegate = ChangeTimePrecedence;

                priority = new DropDownList<TimePrecedencePriority>(panel);
                    // The priority list holds every TimePrecedencePriority value, and clearing
                    // selects the first one.
                    priority.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                    priority.SetDataDirect((TimePrecedencePriority[])Enum.GetValues(typeof(TimePrecedencePriority)));

                priorityPlaceholder = new Label(panel);

                massStartTime = new TextBoxTime(panel);
                    // The time and text fields are optional here; ValidateAll does its own checks
                    // on Mini-Mass times and windows.
                    massStartTime.Required = false;

                massStartTimePlaceholder = new Label(panel);

                waveName = new TextBoxText(panel);
                    waveName.Required = false;

                waveNamePlaceholder = new Label(panel);

                windowFrom = new TextBoxTime(panel);
                    windowFrom.Required = false;

                windowFromPlaceholder = new Label(panel);

                windowTo = new TextBoxTime(panel);
                    windowTo.Required = false;

                windowToPlaceholder = new Label(panel);

                unique = new CheckBox(panel);
                    unique.Text = "Unique Start Times per Course?";

                uniquePlaceholder = new Label(panel);

                remove = new Button(panel);
                    remove.Text = "Remove";
                    remove.SetImage("Minus.gif");
                    remove.ClickDelegate = Remove;

                add = new Button(panel);
                    add.Text = "Add";
                    add.SetImage("Plus.gif");
                    // The row's Add button calls the editor's Add, so it activates the next free
                    // row instead of this one.
                    add.ClickDelegate = editor.Add;

                moveUp = new Button(panel);
                    moveUp.Text = "Move Up";
                    moveUp.SetImage("ToggleUp.gif");
                    moveUp.ClickDelegate = MoveUp;

                moveDown = new Button(panel);
                    moveDown.Text = "Move Down";
                    moveDown.SetImage("ToggleDown.gif");
                    moveDown.ClickDelegate = MoveDown;
            }

            /// <summary>
            /// Changing the source can change which fields and headers any row needs, so all rows
            /// are reconfigured, not just this one.
            /// </summary>
            private void ChangeTimePrecedence()
            {
                editor.view.RedrawSmoothly(delegate { ConfigureAll(editor); });
            }

            /// <summary>
            /// Priority depends on both the source and the row's position, so moving a value to
            /// another index can show or hide its priority field.
            /// </summary>
            private bool ShouldShowPriority
            {
                get
                {
                    return Active && timePrecedenceSource.ValueSelected &&
                           TimePrecedenceHelper.PriorityApplies(timePrecedenceSource.Value, controlPtr);
                }
            }

            /// <summary>
            /// Whether the source dropdown is visible is the row's active flag; ConfigureAll never
            /// sets that dropdown's visibility, so this flag stays independent of the layout pass.
            /// </summary>
            public bool Active
            {
                get { return timePrecedenceSource.Visible; }
                set
                {
                    // Each activation reloads the allowed sources and display time formats from
                    // the current event.
                    if (value)
                    {
                        timePrecedenceSource.SetDataDirect(
                            TimePrecedenceHelper.SourcesAllowedEvent(editor.view.DataTableCacheGet.Event));

                        massStartTime.TimeFormat = editor.view.DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
                        windowFrom.TimeFormat = editor.view.DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
                        windowTo.TimeFormat = editor.view.DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
                    }

                    timePrecedenceSource.Visible = value;
                    // An active row must have a source chosen; an inactive one is not required.
                    timePrecedenceSource.Required = value;
                }
            }


            private void Remove()
            {
                editor.Remove(controlPtr);
            }

            private void MoveUp()
            {
                editor.Swap(controlPtr, true);
            }

            private void MoveDown()
            {
                editor.Swap(controlPtr, false);
            }

            /// <summary>
            /// Converts between the row's fields and a stored precedence, copying only the fields
            /// that belong to the selected source.
            /// </summary>
            public CourseControlTimePrecedence Value
            {
                get
                {
                    CourseControlTimePrecedence controlTimePrecedence = new CourseControlTimePrecedence();

                    controlTimePrecedence.Source = timePrecedenceSource.Value;

                    // The same position rule as ShouldShowPriority decides whether the priority is
                    // kept.
                    if (TimePrecedenceHelper.PriorityApplies(timePrecedenceSource.Value, controlPtr))
                        controlTimePrecedence.Priority = priority.Value;

                    if (timePrecedenceSource.Value == TimePrecedence.Mass)
                        controlTimePrecedence.MassStartTime = massStartTime.Value;

                    if (timePrecedenceSource.Value == TimePrecedence.MiniMass)
                    {
                        // A Mini-Mass row always yields exactly one wave; the editor's Value
                        // getter merges the waves from all rows.
                        controlTimePrecedence.MiniMassStart = new CourseControlTimePrecedenceMiniMassStart[1];
                        controlTimePrecedence.MiniMassStart[0] = new CourseControlTimePrecedenceMiniMassStart();

                        controlTimePrecedence.MiniMassStart[0].MassStartTime = massStartTime.Value;
                        controlTimePrecedence.MiniMassStart[0].WaveName = waveName.Value;
                        controlTimePrecedence.MiniMassStart[0].WindowFrom = windowFrom.Value;
                        controlTimePrecedence.MiniMassStart[0].WindowTo = windowTo.Value;
                    }

                    if (timePrecedenceSource.Value == TimePrecedence.Allocated)
                        controlTimePrecedence.AllocatedTimesUnique = unique.Value;

                    return controlTimePrecedence;
                }
                // Priority is written for every source, but the time, wave, window and unique
                // fields are written only for their own source, so other fields keep whatever the
                // row last held.
                set
                {
                    timePrecedenceSource.Value = value.Source;

                    priority.Value = value.Priority;

                    if (value.Source == TimePrecedence.Mass)
                        massStartTime.Value = value.MassStartTime;

                    // A Mini-Mass value with no waves clears the four wave fields rather than
                    // leaving values from a row previously shown here.
                    if (value.Source == TimePrecedence.MiniMass)
                        if (value.MiniMassStart != null && value.MiniMassStart.Length > 0)
                        {
                            massStartTime.Value = value.MiniMassStart[0].MassStartTime;
                            waveName.Value = value.MiniMassStart[0].WaveName;
                            windowFrom.Value = value.MiniMassStart[0].WindowFrom;
                            windowTo.Value = value.MiniMassStart[0].WindowTo;
                        }
                        else
                        {
                            massStartTime.Clear();
                            waveName.Clear();
                            windowFrom.Clear();
                            windowTo.Clear();
                        }

                    if (value.Source == TimePrecedence.Allocated)
                        unique.Value = value.AllocatedTimesUnique;
                }
            }
        }
    }
}
