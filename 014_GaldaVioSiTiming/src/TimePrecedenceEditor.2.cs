/*
 * Edits a course control's ordered list of time precedence entries, one row of widgets per entry,
 * under a shared header row. Rows are pooled: each is created once, appended to the controls list,
 * and after that only switched between active and inactive. The active rows always form an
 * unbroken run at the front of that list. Add, Remove, Swap and the Value setter change row
 * contents or active state, and most of these then call ConfigureAll to recompute which headers,
 * fields, placeholders and buttons are visible. The Value property converts between the rows and
 * the stored array, splitting and merging Mini-Mass Start waves, and ValidateAll checks order,
 * duplicates and control-type rules across all active rows.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Owns the header labels, the pool of row controls and the bottom Add button, and exposes the
    /// whole list as one array value.
    /// </summary>
    public class TimePrecedenceEditor
    {
        /// <summary>
        /// Used for smooth redraws, for the cached Event that feeds each row's source list, and for
        /// error pop-ups.
        /// </summary>
        View<SiTiming> view;

        LayoutPanel editorPanel;
        Label[] titles;
        LayoutPanel controlsPanel;
        /// <summary>
        /// Every row ever created, in display order; a row's position here equals its controlPtr.
        /// Rows are never taken out, so Add and the Value setter reuse inactive ones before
        /// creating new ones.
        /// </summary>
        List<TimePrecedenceControl> controls;

        /// <summary>
        /// Shown when there are zero or several active rows; it also carries the error raised when
        /// no row is active.
        /// </summary>
        Button add;

        /// <summary>
        /// Starts true and is set only through the Visible property; when false, ConfigureAll hides
        /// every header, field and button it manages.
        /// </summary>
        bool visible = true;


        public TimePrecedenceEditor(View<SiTiming> view)
        {
            this.view = view;

            // Holds the header row, the rows panel and the bottom Add button, in that order.
            editorPanel = new LayoutPanel(view, false);

            // Header row: the label at each index matches a case in ConfigureAll's switch, and
            // only the first six get text here.
            LayoutPanel labelsPanel = new LayoutPanel(editorPanel, true);
            titles = new Label[10];
            for (int x = 0; x < titles.Length; x++)
            {
                titles[x] = new Label(labelsPanel);
            }
            titles[0].Text = "Time Precedence";
            titles[1].Text = "Takes Priority";
            titles[2].Text = "Start Time";
            titles[3].Text = "Wave Name";
            titles[4].Text = "Punch Window From";
            titles[5].Text = "Punch Window To";

            // Each TimePrecedenceControl adds its own row panel to this panel when it is
            // constructed.
            controlsPanel = new LayoutPanel(editorPanel, false);
            controls = new List<TimePrecedenceControl>();

            add = new Button(editorPanel);
            add.Text = "Add";
            add.SetImage("Plus.gif");
            // Clicking Add activates the first inactive row or creates a new one.
            add.ClickDelegate = Add;
        }

        /// <summary>
        /// One editable row: a source drop-down plus the priority, time, wave, window and
        /// uniqueness fields, each with a blank placeholder label that keeps the columns lined up
        /// when the field does not apply.
        /// </summary>
        private class TimePrecedenceControl
        {

            #region Configure All

            /// <summary>
            /// Recomputes visibility for the whole editor in two passes: first it scans the active
            /// rows to count them and note which optional columns any row needs, then it sets each
            /// header and each row's widgets. With one active row whose source needs no extra
            /// column, no headers are shown and the drop-down carries its own caption instead.
            /// </summary>
            public static void ConfigureAll(TimePrecedenceEditor editor)
            {
                // get some values
                int outerpos = 0;
                // Ends up as the controlPtr of the last active row, or stays -1 when none is
                // active, so every Move Down button is then disabled.
                int bottompos = -1;
                bool prioritiesExist = false;
                bool massStartTimesExist = false;
                bool waveNamesExist = false;
                bool uniqueTimesExistCached = false;
                foreach (TimePrecedenceControl control in editor.controls)
                {
                    if (control.Active)
                    {
                        outerpos++;
                        bottompos = control.controlPtr;
                        if (control.ShouldShowPriority)
                        {
                            prioritiesExist = true;
                        }
                        if (control.timePrecedenceSource.ValueSelected)
                        {
                            switch (control.timePrecedenceSource.Value)
                            {
                                case TimePrecedence.MassStartTodayMins:
                                    massStartTimesExist = true;
                                    break;
                                case TimePrecedence.MiniMassStart:
                                    waveNamesExist = true;
                                    break;
                                case TimePrecedence.AllocatedUniqueTimes:
                                    uniqueTimesExistCached = true;
                                    break;
                            }
                        }
                    }
                }

                // titles
                editor.editorPanel.Border = outerpos > 1;
                for (int x = 0; x < editor.titles.Length; x++)
                {
                    bool show = false;
                    // Headers appear only when there is more than one row or some row shows an
                    // extra column; a single plain row is shown without them.
                    if (editor.visible && (outerpos > 1 || prioritiesExist || massStartTimesExist || waveNamesExist))
                    {
                        switch (x)
                        {
                            case 0:
                                show = true;
                                break;
                            case 1:
                                show = prioritiesExist;
                                break;
                            case 2:
                                show = massStartTimesExist || waveNamesExist;
                                break;
                            case 3:
                            case 4:
                            case 5:
                                show = waveNamesExist;
                                break;
                            case 6:
                                show = uniqueTimesExistCached;
                                break;
                            case 7:
                                show = true;
                                break;
                            case 8:
                            case 9:
                                // Headers 8 and 9 sit over the Remove and Move buttons, which only
                                // appear when there are several rows.
                                show = outerpos > 1;
                                break;
                        }
                    }
                    editor.titles[x].Visible = show;
                }

                // controls
                foreach (TimePrecedenceControl control in editor.controls)
                {
                    // When the header row is hidden, the drop-down shows the title text as its own
                    // caption so the field is still labelled.
                    control.timePrecedenceSource.Label = !editor.titles[0].Visible ? editor.titles[0].Text : string.Empty;

                    control.priority.Visible = editor.visible && control.Active && control.ShouldShowPriority;
                    // A placeholder is shown in a row that lacks a field only when another row
                    // shows that field, so the columns stay aligned; if no row needs the column,
                    // neither is shown.
                    control.priorityPlaceholder.Visible = editor.visible && control.Active && !control.ShouldShowPriority && prioritiesExist;
                    control.massStartTime.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected && (control.timePrecedenceSource.Value == TimePrecedence.MassStartTodayMins || control.timePrecedenceSource.Value == TimePrecedence.MiniMassStart);
                    // The start time column is shared by Mass Start Today and Mini-Mass Start
                    // rows, hence the combined flags.
                    control.massStartTimePlaceholder.Visible = editor.visible && control.Active && !control.massStartTime.Visible && (massStartTimesExist || waveNamesExist);
                    control.waveName.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected && control.timePrecedenceSource.Value == TimePrecedence.MiniMassStart;
                    control.waveNamePlaceholder.Visible = editor.visible && control.Active && (!control.timePrecedenceSource.ValueSelected || control.timePrecedenceSource.Value != TimePrecedence.MiniMassStart) && waveNamesExist;
                    control.windowFrom.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected && control.timePrecedenceSource.Value == TimePrecedence.MiniMassStart;
                    control.windowFromPlaceholder.Visible = editor.visible && control.Active && (!control.timePrecedenceSource.ValueSelected || control.timePrecedenceSource.Value != TimePrecedence.MiniMassStart) && waveNamesExist;
                    control.windowTo.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected && control.timePrecedenceSource.Value == TimePrecedence.MiniMassStart;
                    control.windowToPlaceholder.Visible = editor.visible && control.Active && (!control.timePrecedenceSource.ValueSelected || control.timePrecedenceSource.Value != TimePrecedence.MiniMassStart) && waveNamesExist;
                    control.unique.Visible = editor.visible && control.Active && control.timePrecedenceSource.ValueSelected && control.timePrecedenceSource.Value == TimePrecedence.AllocatedUniqueTimes;
                    control.uniquePlaceholder.Visible = editor.visible && control.Active && (!control.timePrecedenceSource.ValueSelected || control.timePrecedenceSource.Value != TimePrecedence.AllocatedUniqueTimes) && uniqueTimesExistCached;

                    control.add.Visible = editor.visible && control.Active && outerpos == 1;
                    control.remove.Visible = editor.visible && control.Active && outerpos > 1;
                    control.moveUp.Visible = editor.visible && control.Active && outerpos > 1;
                    control.moveDown.Visible = editor.visible && control.Active && outerpos > 1;
                    // Example: active rows at positions 0, 1 and 2 give bottompos 2, so row 0
                    // cannot move up and row 2 cannot move down.
                    control.moveUp.Enabled = control.controlPtr > 0;
                    control.moveDown.Enabled = control.controlPtr < bottompos;
                }
                // Also shown when no row is active, so the first entry can always be added.
                editor.add.Visible = editor.visible && outerpos != 1;
            }

            #endregion

            #region Validate All

            /// <summary>
            /// Checks every active row in order and sets validation errors on the offending
            /// widgets, returning false if any check failed. A controlNumber of 0 skips the
            /// control-type checks, 1000 applies the finish rules and any other number applies the
            /// non-start rules; linear false means a free order control.
            /// </summary>
            public static bool ValidateAll(TimePrecedenceEditor editor, int controlNumber, bool linear)
            {
                bool ok = true;

                // Distinct sources seen so far, in first-seen order; each new source is checked
                // against all of them, not just the one before it.
                List<TimePrecedence> priorSources = new List<TimePrecedence>();
                // True when the previous row that has a source selected is a Mini-Mass Start;
                // unselected rows do not reset it.
                bool miniMassSequence = false;
                List<TimeSpan> allMiniMassTimes = new List<TimeSpan>();
                List<TimeSpan?> allWindowFroms = new List<TimeSpan?>();
                List<TimeSpan?> allWindowTos = new List<TimeSpan?>();

                bool anyActive = false;

                foreach (TimePrecedenceControl control in editor.controls)
                {
                    if (control.Active)
                    {
                        // existence
                        anyActive = true;

                        if (control.timePrecedenceSource.ValueSelected)
                        {
                            // sequences of duplicates

                            if (!priorSources.Contains(control.timePrecedenceSource.Value))
                            {

                                foreach (TimePrecedence priorSource in priorSources)
                                {
                                    // Example: rows A, B, C check B after A, then C after both A
                                    // and B; a failing pair sets the message on the later row.
                                    if (!TimePrecedenceHelper.SourceValidToFollow(priorSource, control.timePrecedenceSource.Value))
                                    {
                                        control.timePrecedenceSource.ValidationError = CommonFunctions.FormatEnumName(control.timePrecedenceSource.Value.ToString())
                                            + " cannot follow " + CommonFunctions.FormatEnumName(priorSource.ToString())
                                            + ".";
                                        ok = false;
                                    }
                                }
                                priorSources.Add(control.timePrecedenceSource.Value);

                            }
                            else if (control.timePrecedenceSource.Value != TimePrecedence.MiniMassStart)
                            {
                                // A repeated source is allowed only for Mini-Mass Start waves.
                                control.timePrecedenceSource.ValidationError = "Duplicates not allowed.";
                                ok = false;
                            }
                            else if (!miniMassSequence)
                            {
                                // Example: Mini, Mini, Punch, Mini fails on the fourth row,
                                // because the wave before it is not directly preceded by another
                                // wave.
                                control.timePrecedenceSource.ValidationError = "Mini-Mass Start Waves must all be together.";
                                ok = false;
                            }
                            // Updated after the checks so that the next row sees whether this row
                            // continued a wave run.
                            miniMassSequence = control.timePrecedenceSource.Value == TimePrecedence.MiniMassStart;

                            // validity

                            if (controlNumber != 0)
                            {
                                // 1000 is the control number treated as the finish control here.
                                if (controlNumber == 1000)
                                {
                                    if (!TimePrecedenceHelper.SourceValidForFinishControl(control.timePrecedenceSource.Value))
                                    {
                                        control.timePrecedenceSource.ValidationError = "This is not valid for a Finish control.";
                                        ok = false;
                                    }
                                }
                                else
                                {
                                    // Any number other than 0 and 1000 is treated as an ordinary
                                    // control, so start-only sources are rejected.
                                    if (TimePrecedenceHelper.SourceValidForStartControlOnly(control.timePrecedenceSource.Value))
                                    {
                                        control.timePrecedenceSource.ValidationError = "This is only valid for a Start control.";
                                        ok = false;
                                    }
                                }
                            }

                            if (!linear)
                            {
                                // Free order controls accept only sources that require a punch.
                                if (!TimePrecedenceHelper.SourceRequiringPunch(control.timePrecedenceSource.Value))
                                {
                                    control.timePrecedenceSource.ValidationError = "This is not valid for a Free Order control.";
                                    ok = false;
                                }
                            }

                            // mini mass starts identical
                            if (control.timePrecedenceSource.Value == TimePrecedence.MiniMassStart)
                            {
                                // Waves without a start time are skipped for both the duplicate
                                // check and the overlap check.
                                if (control.massStartTime.Value.HasValue)
                                {
                                    if (allMiniMassTimes.Contains(control.massStartTime.Value.Value))
                                    {
                                        control.massStartTime.ValidationError = "Duplicate Mini-Mass start time";
                                        ok = false;
                                    }
                                    else
                                    {
                                        allMiniMassTimes.Add(control.massStartTime.Value.Value);

                                        for (int x = 0; x < allWindowFroms.Count; x++)
                                        {
                                            // The new window is compared with every earlier wave's
                                            // window; a wave rejected as a duplicate time never
                                            // adds its window to these lists.
                                            if (TimePrecedenceHelper.MiniMassStartPunchWindowsOverlap(allWindowFroms[x], allWindowTos[x], control.windowFrom.Value, control.windowTo.Value))
                                            {
                                                control.windowTo.ValidationError = "This window overlaps with a previous one.";
                                                ok = false;
                                            }
                                        }
                                        allWindowFroms.Add(control.windowFrom.Value);
                                        allWindowTos.Add(control.windowTo.Value);
                                    }
                                }
                            }
                        }
                    }
                }

                // Also fails when rows exist but all are inactive.
                if (!anyActive)
                {
                    editor.add.ValidationError = "You must have added at least one Time Precedence.";
                    ok = false;
                }

                return ok;
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Registers the new row in the editor at the end of the list, so controlPtr is its
            /// index, then builds its widgets in column order on a new row panel. The row starts
            /// visible; callers set Active straight after construction.
            /// </summary>
            public TimePrecedenceControl(TimePrecedenceEditor editor)
            {
                this.editor = editor;

                // create the controlPtr before anything else
                controlPtr = editor.controls.Count;

                // add to control list
                editor.controls.Add(this);

                // UI

                LayoutPanel panel = new LayoutPanel(editor.controlsPanel, true);

                timePrecedenceSource = new DropDownList<TimePrecedence>(panel);
                // Changing the source changes which columns apply, so the whole editor is
                // reconfigured.
                timePrecedenceSource.ChangeDelegate = ChangeTimePrecedence;

                priority = new DropDownList<SiTimingBase.CourseControlConfig.TimePrecedencePriority>(panel);
                // Priority choices are every value of the priority enum, and clearing the field
                // falls back to the first one.
                priority.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                priority.SetDataDirect((SiTimingBase.CourseControlConfig.TimePrecedencePriority[])Enum.GetValues(typeof(SiTimingBase.CourseControlConfig.TimePrecedencePriority)));

                priorityPlaceholder = new Label(panel);

                // These fields are optional at the widget level; ValidateAll applies the wave
                // rules.
                massStartTime = new TextBoxTime(panel);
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
                // The row's own Add button runs the same code as the editor's bottom Add button.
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

            private void ChangeTimePrecedence()
            {
                // Reconfigures inside a smooth redraw so the visibility changes are applied in one
                // step.
                editor.view.RedrawSmoothly(delegate()
                {
                    ConfigureAll(editor);
                });
            }

            DropDownList<TimePrecedence> timePrecedenceSource;
            DropDownList<SiTimingBase.CourseControlConfig.TimePrecedencePriority> priority;
            Label priorityPlaceholder;
            TextBoxTime massStartTime;
            Label massStartTimePlaceholder;
            TextBoxText waveName;
            Label waveNamePlaceholder;
            TextBoxTime windowFrom;
            Label windowFromPlaceholder;
            TextBoxTime windowTo;
            Label windowToPlaceholder;
            CheckBox unique;
            Label uniquePlaceholder;
            Button remove;
            Button add;
            Button moveUp;
            Button moveDown;

            /// <summary>
            /// Whether priority applies depends on both the source and the row's position, so
            /// moving a value to another row can change this result.
            /// </summary>
            private bool ShouldShowPriority
            {
                get
                {
                    return Active && timePrecedenceSource.ValueSelected && TimePrecedenceHelper.PriorityApplies(timePrecedenceSource.Value, controlPtr);
                }
            }

            /// <summary>
            /// The drop-down's visibility is the row's active flag, which is why ConfigureAll never
            /// sets that drop-down's Visible.
            /// </summary>
            public bool Active
            {
                get
                {
                    return timePrecedenceSource.Visible;
                }
                set
                {
                    if (value)
                    {
                        // cache event
                        Event evt = editor.view.DataTableCacheGet<Event>();

                        // Activating reloads the allowed sources and time formats from the current
                        // cached Event, so a reused row picks up the current settings.
                        timePrecedenceSource.SetDataDirect(TimePrecedenceHelper.SourcesAllowedEvent(evt));

                        // UI formatting
                        massStartTime.TimeFormat = evt.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.TimeOfDay);
                        windowFrom.TimeFormat = evt.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.TimeOfDay);
                        windowTo.TimeFormat = evt.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.TimeOfDay);
                    }
                    timePrecedenceSource.Visible = value;
                    // Inactive rows are not required, so hidden rows do not block validation.
                    timePrecedenceSource.Required = value;
                }
            }

            private void Remove()
            {
                // The row asks the editor to remove by index, since the editor shifts later rows'
                // values down.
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
            /// Fixed at construction; rows swap values rather than positions, so this always
            /// matches the row's place in the list.
            /// </summary>
            int controlPtr;
            TimePrecedenceEditor editor;

            #endregion

            #region Value Prop

            /// <summary>
            /// Builds or loads one precedence entry, carrying only the fields that belong to the
            /// selected source.
            /// </summary>
            public SiTimingBase.CourseControlConfig.CourseControlTimePrecedence Value
            {
                get
                {
                    SiTimingBase.CourseControlConfig.CourseControlTimePrecedence value = new SiTimingBase.CourseControlConfig.CourseControlTimePrecedence();
                    value.Source = timePrecedenceSource.Value;
                    // Priority is stored only when it applies to this source at this row's
                    // position.
                    if (TimePrecedenceHelper.PriorityApplies(timePrecedenceSource.Value, controlPtr))
                    {
                        value.Priority = priority.Value;
                    }
                    if (timePrecedenceSource.Value == TimePrecedence.MassStartTodayMins)
                    {
                        value.MassStartTime = massStartTime.Value;
                    }
                    if (timePrecedenceSource.Value == TimePrecedence.MiniMassStart)
                    {
                        // A row always holds exactly one wave; the editor's Value getter merges
                        // the waves of all rows into one entry.
                        value.MiniMassStart = new SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart[1];
                        value.MiniMassStart[0] = new SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart();
                        value.MiniMassStart[0].MassStartTime = massStartTime.Value;
                        value.MiniMassStart[0].WaveName = waveName.Value;
                        value.MiniMassStart[0].WindowFrom = windowFrom.Value;
                        value.MiniMassStart[0].WindowTo = windowTo.Value;
                    }
                    if (timePrecedenceSource.Value == TimePrecedence.AllocatedUniqueTimes)
                    {
                        value.AllocatedTimesUnique = unique.Value;
                    }
                    return value;
                }
                set
                {
                    timePrecedenceSource.Value = value.Source;
                    // The priority is always loaded; the other fields are loaded only for their
                    // own source, so fields of other sources keep old contents but stay hidden by
                    // ConfigureAll.
                    priority.Value = value.Priority;
                    if (value.Source == TimePrecedence.MassStartTodayMins)
                    {
                        massStartTime.Value = value.MassStartTime;
                    }
                    if (value.Source == TimePrecedence.MiniMassStart)
                    {
                        // A wave entry with no wave data clears the wave fields instead of keeping
                        // stale values.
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
                    }
                    if (value.Source == TimePrecedence.AllocatedUniqueTimes)
                    {
                        unique.Value = value.AllocatedTimesUnique;
                    }
                }
            }

            #endregion

        }

        /// <summary>
        /// Moves a value one row up or down by swapping the Value of two neighbouring rows; the row
        /// objects keep their places and controlPtrs.
        /// </summary>
        private void Swap(int controlPtr, bool up)
        {
            if (up && controlPtr == 0)
            {
                view.Application.ShowError("Cannot move up any more.");
                return;
            }
            // The row below must exist and be active, so values never move into the inactive tail.
            if (!up && (controlPtr == controls.Count - 1 || !controls[controlPtr + 1].Active))
            {
                view.Application.ShowError("Cannot move down any more.");
                return;
            }
            int increment = up ? -1 : 1;
            // Example: moving row 2 up gives increment -1, so rows 2 and 1 exchange values through
            // temp.
            SiTimingBase.CourseControlConfig.CourseControlTimePrecedence temp = controls[controlPtr].Value;
            controls[controlPtr].Value = controls[controlPtr + increment].Value;
            controls[controlPtr + increment].Value = temp;
        }

        /// <summary>
        /// Removes a row by copying each later active row's value back one place and deactivating
        /// the last active row, which keeps the active rows contiguous. Example: active rows 0 to
        /// 3, removing 1 copies 2 into 1 and 3 into 2, then deactivates 3.
        /// </summary>
        private void Remove(int controlPtrToRemove)
        {
            view.RedrawSmoothly(delegate()
            {
                for (int x = controlPtrToRemove; x < controls.Count; x++)
                {
                    // The final active row, whether it is the last in the list or is followed by
                    // an inactive row, is the one switched off.
                    if (x < controls.Count - 1 && controls[x + 1].Active)
                    {
                        controls[x].Value = controls[x + 1].Value;
                    }
                    else
                    {
                        controls[x].Active = false;
                        break;
                    }
                }
                TimePrecedenceControl.ConfigureAll(this);
            });
        }

        /// <summary>
        /// Because active rows are contiguous, the first inactive row found is the one just after
        /// the last active row, so the new entry appears at the end.
        /// </summary>
        void Add()
        {
            view.RedrawSmoothly(delegate()
            {
                TimePrecedenceControl next = null;
                foreach (TimePrecedenceControl control in controls)
                {
                    if (!control.Active)
                    {
                        next = control;
                        break;
                    }
                }
                if (next == null)
                {
                    // The constructor adds the new row to the controls list itself.
                    next = new TimePrecedenceControl(this);
                }
                next.Active = true;
                TimePrecedenceControl.ConfigureAll(this);
            });
        }

        /// <summary>
        /// Collects the active rows as one array, keeping non-wave entries in row order and merging
        /// all Mini-Mass Start rows into a single entry at the place of the first one. Example:
        /// rows Punch, Mini at 10:00, Mini at 09:00 give two entries: Punch, then one Mini entry
        /// with the waves sorted to 09:00, 10:00.
        /// </summary>
        public SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] Value
        {
            get
            {
                List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedence> vals = new List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedence>();
                SiTimingBase.CourseControlConfig.CourseControlTimePrecedence miniStart = null;
                List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart> miniMass = new List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart>();
                foreach (TimePrecedenceControl control in controls)
                {
                    if (control.Active)
                    {
                        SiTimingBase.CourseControlConfig.CourseControlTimePrecedence value = control.Value;
                        if (value.Source != TimePrecedence.MiniMassStart)
                        {
                            vals.Add(value);
                        }
                        else
                        {
                            // The first wave row's entry object is kept and receives the merged
                            // wave array below; later wave rows contribute only their waves.
                            if (miniStart == null)
                            {
                                vals.Add(value);
                                miniStart = value;
                            }
                            if (value.MiniMassStart != null)
                            {
                                miniMass.AddRange(value.MiniMassStart);
                            }
                        }
                    }
                }
                if (miniStart != null)
                {
                    if (miniMass.Count > 0)
                    {
                        SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart[] all = miniMass.ToArray();
                        // Waves are sorted by mass start time, whatever their row order.
                        Array.Sort<SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart>(all, delegate(SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart x, SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart y)
                        {
                            return CommonFunctions.CompareTimes(x.MassStartTime, y.MassStartTime, false);
                        });
                        // If no wave data was collected, the first wave entry keeps its own
                        // MiniMassStart as built by the row.
                        miniStart.MiniMassStart = all;
                    }
                }
                return vals.ToArray();
            }
            set
            {
                // A null array deactivates every row, leaving an empty editor.
                if (value == null)
                {
                    foreach (TimePrecedenceControl control in controls)
                    {
                        control.Active = false;
                    }
                }
                else
                {
                    List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedence> precedences = new List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedence>();
                    foreach (SiTimingBase.CourseControlConfig.CourseControlTimePrecedence precedence in value)
                    {
                        // Splits each wave entry that has wave data into one entry per wave, so
                        // each wave gets its own row; other entries map one to one.
                        if (precedence.Source != TimePrecedence.MiniMassStart || precedence.MiniMassStart == null || precedence.MiniMassStart.Length == 0)
                        {
                            precedences.Add(precedence);
                        }
                        else
                        {
                            foreach (SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart mini in precedence.MiniMassStart)
                            {
                                SiTimingBase.CourseControlConfig.CourseControlTimePrecedence miniPrecedence = TimePrecedenceHelper.CreatePrecedence(TimePrecedence.MiniMassStart);
                                miniPrecedence.MiniMassStart = new SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart[] { mini };
                                precedences.Add(miniPrecedence);
                            }
                        }
                    }
                    for (int y = 0; y < precedences.Count; y++)
                    {
                        // Rows are created only when the pool is shorter than the entry list; the
                        // constructor appends the new row, so controls[y] then exists.
                        if (controls.Count == y)
                        {
                            new TimePrecedenceControl(this);
                        }
                        // Activation comes first so the source drop-down is loaded with the
                        // allowed sources before the value is set.
                        controls[y].Active = true;
                        controls[y].Value = precedences[y];
                    }
                    // Leftover rows from a longer earlier list are switched off rather than
                    // removed.
                    for (int y = precedences.Count; y < controls.Count; y++)
                    {
                        controls[y].Active = false;
                    }
                }
                // Runs for both the null and non-null cases so the layout matches the new rows.
                TimePrecedenceControl.ConfigureAll(this);
            }
        }

        /// <summary>
        /// Returns false if any rule failed; the messages are placed on the relevant widgets rather
        /// than returned.
        /// </summary>
        public bool Validate(int controlNumber, bool linear)
        {
            return TimePrecedenceControl.ValidateAll(this, controlNumber, linear);
        }

        /// <summary>
        /// Write-only; hiding the editor reruns ConfigureAll, which hides everything it controls
        /// while visible is false.
        /// </summary>
        public bool Visible
        {
            set
            {
                visible = value;
                TimePrecedenceControl.ConfigureAll(this);
            }
        }
    }
}
