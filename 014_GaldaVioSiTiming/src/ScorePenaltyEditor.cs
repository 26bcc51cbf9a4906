/*
 * Builds and runs a block of controls inside a View for editing one course control's optional time
 * limit and its banded score penalties or bonuses. Configure must run for the current course
 * variant first: it works out from the result method which options apply. Display then loads a
 * CourseControl's TimeLimitConfig into the controls, and ValueForSave reads them back into a
 * CourseControlTimeLimit, or null. ShowHide keeps visibility in step with the checkbox and with
 * the flags in timeLimitCanApply and penaltiesCanApply. Penalty bands are BandRow objects held in
 * rows. They are hidden and cleared rather than removed, and hidden rows are reused.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Holds the editor's controls and the flags computed by Configure, and converts between those
    /// controls and CourseControlConfig time limit objects.
    /// </summary>
    public class ScorePenaltyEditor<T> where T : DataTableCacheGetCourseVariant
    {
        /// <summary>
        /// Flags that say which time limit options are offered. Yes allows a limit at all.
        /// CanBeTimeOfDay is added only when penalties do not apply. CanBeSinceLast is kept in step
        /// with whether an earlier control already has a limit.
        /// </summary>
        [Flags]
        enum TimeLimitApplicable
        {
            No = 0x00,
            Yes = 0x01,
            CanBeTimeOfDay = 0x02,
            CanBeSinceLast = 0x04
        }

        private View<GaldaVio.SiTiming.SiTiming, SiTimingDatabase, T> view;
        private CheckBox haveTimeLimit;
        private CheckBox timeLimitIsTimeOfDay;
        private TextBoxTime timeLimit;
        private CheckBox timeLimitIsSinceLast;
        private DropDownList<CourseControl.StandardPenalties> standardPenalties;
        /// <summary>
        /// Seven header labels, one over each BandRow column. Indexes 1 to 3 get their text in
        /// Configure, and index 6 stays blank above the remove buttons.
        /// </summary>
        private List<Label> titles;
        private LayoutPanel rowsPanel;
        /// <summary>
        /// Every BandRow created so far, in creation order. The BandRow constructor appends itself
        /// here, and a row counts as in use while it is visible.
        /// </summary>
        private List<BandRow> rows;
        private Button add;
        /// <summary>
        /// Set by Configure, with the CanBeSinceLast bit adjusted again by ConfigurePreviousLimit
        /// for each control displayed.
        /// </summary>
        private TimeLimitApplicable timeLimitCanApply;
        /// <summary>
        /// True when the course's result method allows penalties. The penalty rows and the standard
        /// penalties list are shown only when this is true and a time limit is ticked.
        /// </summary>
        private bool penaltiesCanApply;

        /// <summary>
        /// Creates every control in display order. Nothing is tied to a course here; Configure
        /// supplies texts, formats and options later.
        /// </summary>
        public ScorePenaltyEditor(View<GaldaVio.SiTiming.SiTiming, SiTimingDatabase, T> view)
        {
            this.view = view;
            this.haveTimeLimit = new CheckBox(view);
            this.haveTimeLimit.ChangeDelegate = ChangeTimeLimit;
            // The time-of-day checkbox, the time box and the since-last checkbox share this one
            // panel.
            LayoutPanel timeLimitTimeOfDayRow = new LayoutPanel(view, true);
            this.timeLimitIsTimeOfDay = new CheckBox(timeLimitTimeOfDayRow);
            this.timeLimitIsTimeOfDay.Text = "Time of Day?";
            this.timeLimitIsTimeOfDay.ChangeDelegate = ChangeTimeOfDay;
            this.timeLimit = new TextBoxTime(timeLimitTimeOfDayRow);
            this.timeLimit.Label = "Time Limit";
            // ShowHide later sets Required to match the box's visibility.
            this.timeLimit.Required = false;
            this.timeLimitIsSinceLast = new CheckBox(timeLimitTimeOfDayRow);
            this.timeLimitIsSinceLast.Text = "Time limit is since last limit?";
            this.standardPenalties = new DropDownList<CourseControl.StandardPenalties>(view);
            this.standardPenalties.Label = "Apply Standard Penalties";
            this.standardPenalties.ChangeDelegate = ApplyStandardPenalties;
            this.standardPenalties.Required = false;
            LayoutPanel titlesRow = new LayoutPanel(view, true);
            this.titles = new List<Label>();
            this.AddTitle(titlesRow, "Penalty/Bonus Type");
            // The three untitled labels here sit over the time from, time to and repeat columns;
            // Configure fills them in.
            this.AddTitle(titlesRow);
            this.AddTitle(titlesRow);
            this.AddTitle(titlesRow);
            this.AddTitle(titlesRow, "Points Lost/Gained");
            this.AddTitle(titlesRow, "Points Required");
            this.AddTitle(titlesRow);
            this.rowsPanel = new LayoutPanel(view, false);
            this.rows = new List<BandRow>();
            this.add = new Button(view);
            this.add.Text = "Add Penalty";
            this.add.SetImage("Plus.gif");
            this.add.ClickDelegate = AddBandRow;
        }

        /// <summary>
        /// A null or empty title leaves the label's text unset.
        /// </summary>
        private void AddTitle(LayoutPanel titlesRow, string title = null)
        {
            Label titleRow = new Label(titlesRow);
            if (!String.IsNullOrEmpty(title))
            {
                titleRow.Text = title;
            }
            this.titles.Add(titleRow);
        }

        private void ChangeTimeLimit()
        {
            this.ShowHide();
        }

        private void ChangeTimeOfDay()
        {
            this.ConfigureTimeLimitTimeOfDay();
        }

        /// <summary>Show or hide the controls according to present selections</summary>
        private void ShowHide()
        {
            // The body runs only when the wanted state differs from the time limit box's current
            // visibility. Repeat calls with no change therefore leave the rows and the standard
            // penalties selection alone.
            this.view.RedrawSmoothly(() =>
                {
                    // The checkbox only counts when a time limit is allowed at all; otherwise
                    // everything below is treated as off.
                    bool value = (this.timeLimitCanApply & TimeLimitApplicable.Yes) > 0 ? this.haveTimeLimit.Value : false;
                    if (value != this.timeLimit.Visible)
                    {
                        this.timeLimitIsTimeOfDay.Visible = value && (this.timeLimitCanApply & TimeLimitApplicable.CanBeTimeOfDay) > 0;
                        this.timeLimit.Visible = value;
                        this.timeLimit.Required = value;
                        this.ConfigureTimeLimitTimeOfDay();
                        this.timeLimitIsSinceLast.Visible = value && (this.timeLimitCanApply & TimeLimitApplicable.CanBeSinceLast) > 0;
                        // From here on, value means "show the penalty section": it needs a ticked
                        // time limit and a result method that allows penalties.
                        value = value && this.penaltiesCanApply;
                        this.standardPenalties.Visible = value;
                        if (!value)
                        {
                            // Clearing the dropdown drops any earlier choice of standard penalties
                            // once the section is hidden.
                            this.standardPenalties.Clear();
                        }
                        foreach (Label titleRow in this.titles)
                        {
                            titleRow.Visible = value;
                        }
                        if (value)
                        {
                            // Guarantees at least one band. The BandRow constructor adds itself to
                            // rows, so rows[0] exists afterwards.
                            if (this.rows.Count == 0)
                            {
                                new BandRow(this);
                            }
                            this.rows[0].Visible = true;
                        }
                        else
                        {
                            // Hiding a row through its Visible setter also clears its values.
                            // Turning the limit off therefore discards the bands entered.
                            foreach (BandRow row in this.rows)
                            {
                                row.Visible = value;
                            }
                        }
                        this.add.Visible = value;
                    }
                });
        }

        /// <summary>
        /// Uses the event's time-of-day display format only when that option is allowed and ticked,
        /// and the normal display format otherwise. Display calls this before loading the limit
        /// value so the box already has the right format.
        /// </summary>
        private void ConfigureTimeLimitTimeOfDay()
        {
            this.timeLimit.TimeFormat = (this.timeLimitCanApply & TimeLimitApplicable.CanBeTimeOfDay) > 0 && this.timeLimitIsTimeOfDay.Value
                                            ? this.view.DataTableCacheGet.CourseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display)
                                            : this.view.DataTableCacheGet.CourseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
        }

        /// <summary>
        /// Replaces the bands with the chosen standard set through DisplayPenalties. When the list
        /// is cleared nothing is selected, and the rows are left as they are.
        /// </summary>
        private void ApplyStandardPenalties()
        {
            if (this.standardPenalties.ValueSelected)
            {
                this.DisplayPenalties(this.standardPenalties.Value.Penalties);
            }
        }

        /// <summary>
        /// Reuses the first hidden row that comes after the last visible one, and creates a row
        /// only when none exists. For example, with rows visible, hidden, visible, hidden, hidden,
        /// the loop ends on index 3, not on the gap at index 1.
        /// </summary>
        private void AddBandRow()
        {
            this.view.RedrawSmoothly(() =>
                {
                    BandRow newRow = null;
                    foreach (BandRow row in this.rows)
                    {
                        if (row.Visible)
                        {
                            // Try for another one later
                            newRow = null;
                        }
                        else if (newRow == null)
                        {
                            // Found the first one not in use
                            newRow = row;
                        }
                    }

                    // Ensure there is a row
                    if (newRow == null)
                    {
                        newRow = new BandRow(this);
                    }

                    // Show it
                    newRow.Visible = true;
                });
        }

        /// <summary>
        /// Must run for the current course variant before Display or ValueForSave, because both
        /// rely on the flags it computes. It also relabels the headers, reloads the standard
        /// penalty list, applies ShowHide and updates each row's time formats.
        /// </summary>
        public void Configure()
        {
            CourseVariant courseVariant = this.view.DataTableCacheGet.CourseVariant;
            this.penaltiesCanApply = ResultMethodHelper.PenaltiesApply(courseVariant.Course.ResultMethod);
            this.timeLimitCanApply = TimeLimitApplicable.No;
            if (ResultMethodHelper.TimeLimitApplies(courseVariant.Course.ResultMethod))
            {
                this.timeLimitCanApply = TimeLimitApplicable.Yes;
                // A time-of-day limit is offered only for result methods without penalties.
                if (!this.penaltiesCanApply)
                {
                    this.timeLimitCanApply |= TimeLimitApplicable.CanBeTimeOfDay;
                }
                // With no control given, the scan sets CanBeSinceLast if any control in the
                // variant has a time limit. Display narrows this later to controls before the one
                // shown.
                this.ConfigurePreviousLimit(null);
            }
            this.haveTimeLimit.Visible = (this.timeLimitCanApply & TimeLimitApplicable.Yes) > 0;
            string temp = "Apply a time limit";
            if (this.penaltiesCanApply)
            {
                temp += " and penalties";
            }
            temp += "?";
            this.haveTimeLimit.Text = temp;
            this.titles[1].Text = "Time >";
            this.titles[2].Text = "Time <=";
            this.titles[3].Text = "Repeat";
            this.standardPenalties.SetDataDirect(CourseControl.StandardPenalties.GetStandardPenalties(courseVariant.Course.Event));
            this.ShowHide();
            foreach (BandRow row in this.rows)
            {
                row.Configure();
            }
        }

        /// <summary>
        /// Sets CanBeSinceLast when penalties apply and a control listed before courseControl in
        /// the variant's Controls has a TimeLimitConfig. The scan stops on reaching courseControl
        /// itself, so its own limit is not counted. When penalties do not apply, the bit always
        /// ends up cleared.
        /// </summary>
        private void ConfigurePreviousLimit(CourseControl courseControl)
        {
            bool havePreviousLimit = false;
            if (this.penaltiesCanApply)
            {
                foreach (CourseControl control in this.view.DataTableCacheGet.CourseVariant.Controls)
                {
                    if (courseControl != null && control == courseControl)
                    {
                        break;
                    }
                    if (control.TimeLimitConfig != null)
                    {
                        havePreviousLimit = true;
                        break;
                    }
                }
            }
            // Toggles the bit only when it disagrees with havePreviousLimit and leaves the other
            // flags alone. For example, if the bit is set and no earlier limit is found, XOR
            // clears it; if the bit is clear and a limit is found, XOR sets it.
            if(((this.timeLimitCanApply & TimeLimitApplicable.CanBeSinceLast) > 0) != havePreviousLimit)
            {
                this.timeLimitCanApply ^= TimeLimitApplicable.CanBeSinceLast;
            }
        }

        /// <summary>
        /// Loads one course control; courseControl must not be null, because its TimeLimitConfig is
        /// read directly. When it has no limit, only the checkbox is changed, and ShowHide then
        /// hides the other controls if they were showing.
        /// </summary>
        public void Display(CourseControl courseControl)
        {
            // Runs first so that CanBeSinceLast is correct for this control before ShowHide and
            // ValueForSave use it.
            this.ConfigurePreviousLimit(courseControl);
            this.haveTimeLimit.Value = courseControl.TimeLimitConfig != null;
            if (courseControl.TimeLimitConfig != null)
            {
                this.timeLimitIsTimeOfDay.Value = courseControl.TimeLimitConfig.TimeLimitIsTimeOfDay;
                this.ConfigureTimeLimitTimeOfDay();
                this.timeLimit.Value = courseControl.TimeLimitConfig.TimeLimit;
                this.timeLimitIsSinceLast.Value = courseControl.TimeLimitConfig.TimeLimitIsSinceLast;
                this.DisplayPenalties(courseControl.TimeLimitConfig.CourseControlScorePenalty);
            }
            this.ShowHide();
        }

        /// <summary>
        /// A null array hides and clears every row. Otherwise penalty i goes into rows[i] and the
        /// leftover rows are hidden. For example, with 3 rows and 5 penalties, rows 0 to 2 are
        /// reused and two rows are created; with 3 rows and 2 penalties, row 2 is hidden and
        /// cleared.
        /// </summary>
        private void DisplayPenalties(CourseControlConfig.CourseControlScorePenalty[] penalties)
        {
            this.view.RedrawSmoothly(() =>
                {
                    if (penalties == null)
                    {
                        foreach (BandRow row in this.rows)
                        {
                            row.Visible = false;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < penalties.Length; i++)
                        {
                            // The rows grow by one on each pass, so only i equal to Count needs a
                            // new row, which appends itself at index i.
                            if (i == this.rows.Count)
                            {
                                new BandRow(this);
                            }
                            this.rows[i].Value = penalties[i];
                            // Setting Visible after Value reruns EnableControls with the row
                            // visible, so the Required flags come out right.
                            this.rows[i].Visible = true;
                        }
                        for (int i = penalties.Length; i < this.rows.Count; i++)
                        {
                            this.rows[i].Visible = false;
                        }
                    }
                });
        }

        /// <summary>
        /// Returns null when no time limit is allowed or the box is unticked. The two checkbox
        /// options are masked by their flags, so a hidden but ticked checkbox is never saved.
        /// </summary>
        public CourseControlConfig.CourseControlTimeLimit ValueForSave()
        {
            if ((timeLimitCanApply & TimeLimitApplicable.Yes) == 0 || !this.haveTimeLimit.Value)
            {
                return null;
            }
            CourseControlConfig.CourseControlTimeLimit timeLimit = new CourseControlConfig.CourseControlTimeLimit();
            // Reads the time box directly. While it is shown, ShowHide keeps it Required.
            timeLimit.TimeLimit = this.timeLimit.Value.Value;
            timeLimit.TimeLimitIsSinceLast = (this.timeLimitCanApply & TimeLimitApplicable.CanBeSinceLast) > 0 && this.timeLimitIsSinceLast.Value;
            timeLimit.TimeLimitIsTimeOfDay = (this.timeLimitCanApply & TimeLimitApplicable.CanBeTimeOfDay) > 0 && this.timeLimitIsTimeOfDay.Value;
            if (this.penaltiesCanApply)
            {
                List<CourseControlConfig.CourseControlScorePenalty> penalties = new List<CourseControlConfig.CourseControlScorePenalty>();
                // Only visible rows count. Hidden rows stay in the list but hold cleared values.
                foreach (BandRow row in this.rows)
                {
                    if (row.Visible)
                    {
                        penalties.Add(row.Value);
                    }
                }
                // With no visible bands, CourseControlScorePenalty is left at its default rather
                // than set to an empty array.
                if (penalties.Count > 0)
                {
                    timeLimit.CourseControlScorePenalty = penalties.ToArray();
                }
            }
            return timeLimit;
        }

        /// <summary>
        /// Flags combined into the seven dropdown choices. Penalty or Bonus sets the sign.
        /// Repeating or OneOff decides whether time to and repeat are used. LoseAll means no points
        /// amount is entered. PointsRequired enables the points-required box. Clearance is stored
        /// as PointsRequired equal to decimal.MaxValue.
        /// </summary>
        [Flags]
        enum PenaltyType
        {
            None = 0x00,
            Penalty = 0x01,
            Bonus = 0x02,
            Repeating = 0x04,
            OneOff = 0x08,
            LoseAll = 0x10,
            PointsRequired = 0x20,
            Clearance = 0x40
        }

        /// <summary>
        /// One penalty or bonus band, shown as a row of controls in rowsPanel and mapped to and
        /// from a CourseControlScorePenalty.
        /// </summary>
        class BandRow
        {
            private ScorePenaltyEditor<T> scorePenaltyEditor;
            private DropDownList<PenaltyType> penaltyType;
            private TextBoxTime timeFrom;
            private TextBoxTime timeTo;
            private TextBoxTime repeat;
            private TextBoxDecimal pointsLost;
            private TextBoxDecimal pointsRequired;
            private Button remove;

            public BandRow(ScorePenaltyEditor<T> scorePenaltyEditor)
            {
                this.scorePenaltyEditor = scorePenaltyEditor;
                // Registers itself with the editor, so callers can write new BandRow(editor) and
                // then reach the row through rows.
                this.scorePenaltyEditor.rows.Add(this);
                LayoutPanel bandRow = new LayoutPanel(this.scorePenaltyEditor.rowsPanel, true);
                this.penaltyType = new DropDownList<PenaltyType>(bandRow);
                this.penaltyType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                this.penaltyType.ChangeDelegate = ChangePenaltyType;
                // The Value setter rebuilds its mask from the stored fields and should land on one
                // of these combinations. For example, a penalty with no repeat, no points amount
                // and no points required gives OneOff, LoseAll and Penalty, the second entry.
                this.penaltyType.Data = new DropDownList<PenaltyType>.DropDownListData[]
                    {
                        CreatePenaltyTypeDropDownListData(PenaltyType.Repeating, PenaltyType.Penalty),
                        CreatePenaltyTypeDropDownListData(PenaltyType.OneOff, PenaltyType.LoseAll, PenaltyType.Penalty),
                        CreatePenaltyTypeDropDownListData(PenaltyType.Repeating, PenaltyType.Clearance, PenaltyType.Bonus),
                        CreatePenaltyTypeDropDownListData(PenaltyType.OneOff, PenaltyType.Penalty),
                        CreatePenaltyTypeDropDownListData(PenaltyType.Repeating, PenaltyType.Bonus),
                        CreatePenaltyTypeDropDownListData(PenaltyType.Repeating, PenaltyType.Bonus, PenaltyType.PointsRequired),
                        CreatePenaltyTypeDropDownListData(PenaltyType.OneOff, PenaltyType.Bonus)
                    };
                this.timeFrom = new TextBoxTime(bandRow);
                this.timeTo = new TextBoxTime(bandRow);
                this.timeTo.Required = false;
                this.repeat = new TextBoxTime(bandRow);
                this.pointsLost = new TextBoxDecimal(bandRow);
                this.pointsRequired = new TextBoxDecimal(bandRow);
                this.remove = new Button(bandRow);
                this.remove.Text = "Remove Penalty";
                this.remove.SetImage("Minus.gif");
                this.remove.ClickDelegate = Remove;
                if (this.scorePenaltyEditor.view.Application.CurrentOpenView == this.scorePenaltyEditor.view)
                {
                    // Only do this if it's in use - otherwise it will be done when this row is displayed
                    this.Configure();
                }
            }

            /// <summary>
            /// ORs the flags into the item's value and joins their formatted names with spaces, in
            /// argument order. For example, Repeating and Penalty give the value 0x05.
            /// </summary>
            private DropDownList<PenaltyType>.DropDownListData CreatePenaltyTypeDropDownListData(params PenaltyType[] penaltyTypeFlags)
            {
                PenaltyType value = PenaltyType.None;
                List<string> textList = new List<string>();
                foreach (PenaltyType penaltyType in penaltyTypeFlags)
                {
                    value |= penaltyType;
                    textList.Add(CommonFunctions.FormatEnumName(penaltyType.ToString()));
                }
                return new DropDownList<PenaltyType>.DropDownListData(String.Join(" ", textList.ToArray()), value);
            }

            private void ChangePenaltyType()
            {
                this.EnableControls();
            }

            /// <summary>
            /// Only hides the row. It stays in rows, the Visible setter clears it, and AddBandRow
            /// or DisplayPenalties can reuse it.
            /// </summary>
            private void Remove()
            {
                this.scorePenaltyEditor.view.RedrawSmoothly(() =>
                    {
                        this.Visible = false;
                    });
            }

            /// <summary>
            /// All three time boxes use the event's plain display format; the time-of-day option
            /// applies only to the editor's own time limit box.
            /// </summary>
            public void Configure()
            {
                CourseVariant courseVariant = this.scorePenaltyEditor.view.DataTableCacheGet.CourseVariant;
                this.timeFrom.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
                this.timeTo.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
                this.repeat.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
            }

            /// <summary>
            /// Fields are Required only while the row is visible, so hidden, cleared rows place no
            /// demands on input. Time to and repeat are enabled only for Repeating bands. Points
            /// lost is disabled by LoseAll, and points required is enabled only by PointsRequired,
            /// which leaves it off for Clearance.
            /// </summary>
            private void EnableControls()
            {
                this.penaltyType.Required = this.Visible;
                this.timeFrom.Required = this.Visible;
                this.timeTo.Enabled = (this.penaltyType.Value & PenaltyType.Repeating) > 0;
                this.repeat.Enabled = (this.penaltyType.Value & PenaltyType.Repeating) > 0;
                this.repeat.Required = this.Visible && this.repeat.Enabled;
                this.pointsLost.Enabled = (this.penaltyType.Value & PenaltyType.LoseAll) == 0;
                this.pointsLost.Required = this.Visible && this.pointsLost.Enabled;
                this.pointsRequired.Enabled = (this.penaltyType.Value & PenaltyType.PointsRequired) > 0;
                this.pointsRequired.Required = this.Visible && this.pointsRequired.Enabled;
            }

            public CourseControlConfig.CourseControlScorePenalty Value
            {
                get
                {
                    // Disabled or empty fields become null, so values left in a box that is
                    // disabled after a type change are not saved.
                    CourseControlConfig.CourseControlScorePenalty value = new CourseControlConfig.CourseControlScorePenalty();
                    value.IsBonus = (this.penaltyType.Value & PenaltyType.Bonus) > 0;
                    // From is read unconditionally; timeFrom is Required whenever the row is
                    // visible.
                    value.From = this.timeFrom.Value.Value;
                    if (this.timeTo.Enabled && this.timeTo.Value != null)
                    {
                        value.To = this.timeTo.Value.Value;
                    }
                    else
                    {
                        value.To = null;
                    }
                    if (this.repeat.Enabled && this.repeat.Value != null)
                    {
                        value.Repeat = this.repeat.Value.Value;
                    }
                    else
                    {
                        value.Repeat = null;
                    }
                    if (this.pointsLost.Enabled && this.pointsLost.Value != null)
                    {
                        value.PointsLostOrGained = this.pointsLost.Value.Value;
                    }
                    else
                    {
                        value.PointsLostOrGained = null;
                    }
                    if (this.pointsRequired.Enabled && this.pointsRequired.Value != null)
                    {
                        value.PointsRequired = this.pointsRequired.Value.Value;
                    }
                    else if ((this.penaltyType.Value & PenaltyType.Clearance) > 0)
                    {
                        value.PointsRequired = decimal.MaxValue;
                    }
                    else
                    {
                        value.PointsRequired = null;
                    }
                    return value;
                }
                set
                {
                    // Rebuilds the dropdown mask from which fields are present: a Repeat value
                    // means Repeating, a missing points amount means LoseAll, and decimal.MaxValue
                    // means Clearance.
                    PenaltyType mask = PenaltyType.None;
                    if (value.IsBonus)
                    {
                        mask |= PenaltyType.Bonus;
                    }
                    else
                    {
                        mask |= PenaltyType.Penalty;
                    }
                    this.timeFrom.Value = value.From;
                    this.timeTo.Value = value.To;
                    if (value.Repeat != null)
                    {
                        this.repeat.Value = value.Repeat.Value;
                        mask |= PenaltyType.Repeating;
                    }
                    else
                    {
                        this.repeat.Value = null;
                        mask |= PenaltyType.OneOff;
                    }
                    if (value.PointsLostOrGained != null)
                    {
                        this.pointsLost.Value = value.PointsLostOrGained.Value;
                    }
                    else
                    {
                        this.pointsLost.Value = null;
                        mask |= PenaltyType.LoseAll;
                    }
                    if (value.PointsRequired != null)
                    {
                        if (value.PointsRequired == decimal.MaxValue && value.PointsRequired != null)
                        {
                            this.pointsRequired.Value = null;
                            mask |= PenaltyType.Clearance;
                        }
                        else
                        {
                            this.pointsRequired.Value = value.PointsRequired.Value;
                            mask |= PenaltyType.PointsRequired;
                        }
                    }
                    else
                    {
                        this.pointsRequired.Value = null;
                    }
                    // The mask is applied after the fields are loaded, and EnableControls then
                    // brings enabling and Required into line with it.
                    this.penaltyType.Value = mask;
                    this.EnableControls();
                }
            }

            /// <summary>
            /// The dropdown's visibility stands for the whole row, so every column is set together
            /// in the setter.
            /// </summary>
            public bool Visible
            {
                get
                {
                    return this.penaltyType.Visible;
                }
                set
                {
                    this.penaltyType.Visible = value;
                    this.timeFrom.Visible = value;
                    this.timeTo.Visible = value;
                    this.repeat.Visible = value;
                    this.pointsLost.Visible = value;
                    this.pointsRequired.Visible = value;
                    this.remove.Visible = value;
                    // Hiding wipes every value, which is how removed or unused rows lose stale
                    // data before reuse.
                    if (!value)
                    {
                        this.penaltyType.Value = PenaltyType.None;
                        this.timeFrom.Value = null;
                        this.timeTo.Value = null;
                        this.repeat.Value = null;
                        this.pointsLost.Value = null;
                        this.pointsRequired.Value = null;
                    }
                    // Runs on both show and hide so the Required flags follow the new visibility.
                    this.EnableControls();
                }
            }
        }
    }
}
