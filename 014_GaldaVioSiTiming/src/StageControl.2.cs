/*
 * Builds and drives an editor that splits one single-variant course into sections in course order:
 * liaison controls before the start, an optional journey start, liaison controls, then a stage row
 * and a liaison row for each stage, an optional journey finish and trailing liaison controls.
 * ShowData cuts the course's controls into those sections by stage name and control number and
 * hands each section its slice. Configure recomputes visibility and enablement from the
 * free-order, multi-run and stage-option settings and passes down to every section.
 * ExtraValidation and UpdateCourse walk the same sections in the same order; UpdateCourse
 * renumbers controls, writes control masters, deletes controls that no section kept and collects
 * warnings read through SaveWarnings. DelayedBuild must run before ShowData, Configure or any
 * setter, because it creates every widget those methods touch.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Holds the state the nested section classes reach back into: the read-only flag, visibility
    /// and enablement, the free-order and multi-run checkboxes, the list of every control master
    /// box and the save warnings.
    /// </summary>
    public class StageControl : IControl
    {
        private View<SiTiming> view;
        /// <summary>
        /// When true, control master boxes show long control names instead of editable published
        /// codes, and the add and remove buttons and the explanation text are hidden.
        /// </summary>
        private readonly bool readOnly;

        private CheckBox freeOrder;
        private DataLabel freeOrderExplain;
        private CheckBox multiRun;
        private TextBoxTime startPunchWindow;
        private Label startPunchWindowExplain;
        /// <summary>
        /// Flag set edited as checkboxes; the JourneyStartFinish flag decides whether the journey
        /// start and finish sections show, save anything, and whether the first stage may be
        /// numbered from 0.
        /// </summary>
        private CheckBoxList<StageOptions> stageOptions;

        /// <summary>
        /// Four column header labels, shown only when free order and multi-run are both on; the
        /// fourth also needs the editor to be editable.
        /// </summary>
        private Label[] titles;
        private LiaisonControls preStart;
        private JourneyStartOrFinish journeyStart;
        private LiaisonControls postStart;
        private LayoutPanel stagesPanel;
        /// <summary>
        /// Kept in step with afterStages: AddStageControl appends to both, so afterStages[i] always
        /// holds the liaison controls that follow stages[i], and StageControlsInCourseOrder can
        /// pair them by index.
        /// </summary>
        private List<StageControlInner> stages;
        private List<LiaisonControls> afterStages;
        private Button addStage;
        private JourneyStartOrFinish journeyFinish;
        private LiaisonControls postFinish;

        /// <summary>
        /// Set by ShowData when the stage start control masters of the loaded course do not share
        /// one punch window; it hides the window box and stops the save from rewriting the start
        /// masters' punch windows.
        /// </summary>
        private bool existingStartPunchWindowMismatch;

        public StageControl(View<SiTiming> view, bool readOnly)
        {
            this.view = view;
            this.readOnly = readOnly;
        }

        /// <summary>
        /// Creates every widget; nothing is built in the constructor. Stage rows are not made here
        /// but later by AddStageControl, which places them in stagesPanel rather than directly in
        /// the view.
        /// </summary>
        public void DelayedBuild()
        {
            freeOrder = new CheckBox(view);
            freeOrder.Text = "Stages to be able to be done in any order?";
            freeOrder.ChangeDelegate = ChangeFreeOrder;
            freeOrderExplain = new DataLabel(view);
            freeOrderExplain.SetFont(Label.FontType.Default);
            multiRun = new CheckBox(view);
            multiRun.Text = "Allow stages to be done more than once?";
            multiRun.ChangeDelegate = ChangeMultiRun;

            LayoutPanel startPunchWindowPanel = new LayoutPanel(view, true);
            startPunchWindow = new TextBoxTime(startPunchWindowPanel);
            startPunchWindow.Required = false;
            startPunchWindow.Label = "Stage Start Window";
            startPunchWindowExplain = new Label(startPunchWindowPanel);

            stageOptions = new CheckBoxList<StageOptions>(view, CheckBoxListStyle.Vertical);
            var options = new List<CheckBoxList<StageOptions>.CheckBoxListData>();
            // Every StageOptions value except None gets a checkbox, so None is represented by no
            // box being ticked.
            foreach (StageOptions option in Enum.GetValues(typeof(StageOptions)))
            {
                if (option != StageOptions.None)
                {
                    options.Add(new CheckBoxList<StageOptions>.CheckBoxListData(option));
                }
            }
            stageOptions.Data = options.ToArray();
            stageOptions.ChangeDelegate = ChangeStageOptions;

            LayoutPanel titlesPanel = new LayoutPanel(view, true);
            // Only the first three labels are given text here.
            titles = new Label[4];
            for (int i = 0; i < titles.Length; i++)
            {
                titles[i] = new Label(titlesPanel);
            }
            titles[0].Text = " ";
            titles[1].Text = "Runs to Count";
            titles[2].Text = "Maximum Runs";

            // The sections are created in the same order that StageControlsInCourseOrder returns
            // them.
            preStart = new LiaisonControls(this, view);
            journeyStart = new JourneyStartOrFinish(this, false);
            postStart = new LiaisonControls(this, view);
            stagesPanel = new LayoutPanel(view, false);
            stages = new List<StageControlInner>();
            afterStages = new List<LiaisonControls>();

            addStage = new Button(view);
            addStage.Text = "Add Stage";
            addStage.SetImage("Plus.gif");
            addStage.ClickDelegate = AddStage;

            journeyFinish = new JourneyStartOrFinish(this, true);
            postFinish = new LiaisonControls(this, view);
        }

        /// <summary>
        /// Each change handler only re-runs Configure, so everything that depends on the checkbox
        /// follows its new value.
        /// </summary>
        private void ChangeFreeOrder()
        {
            Configure();
        }

        private void ChangeMultiRun()
        {
            Configure();
        }

        private void ChangeStageOptions()
        {
            Configure();
        }

        /// <summary>
        /// Builds a fresh array on every call: preStart, journeyStart, postStart, then each stage
        /// followed by its liaison row, then journeyFinish and postFinish. With two stages that is
        /// 3 + 4 + 2 = 9 entries. CutUpCourse, ShowData and UpdateCourse all index their arrays by
        /// this order, so it must stay the same between calls.
        /// </summary>
        private StageControlCourseControls[] StageControlsInCourseOrder
        {
            get
            {
                List<StageControlCourseControls> result = new List<StageControlCourseControls>();
                result.Add(preStart);
                result.Add(journeyStart);
                result.Add(postStart);
                for (int i = 0; i < stages.Count; i++)
                {
                    result.Add(stages[i]);
                    result.Add(afterStages[i]);
                }
                result.Add(journeyFinish);
                result.Add(postFinish);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Appends a hidden stage row and its liaison row; showing each an empty slice leaves the
        /// stage's shouldShow false, so it stays invisible until AddStageIfPossible activates it.
        /// </summary>
        private void AddStageControl()
        {
            StageControlInner stage = new StageControlInner(this, stagesPanel);
            stage.ShowData(new CourseControl[0]);
            stages.Add(stage);

            LiaisonControls afterStage = new LiaisonControls(this, stagesPanel);
            afterStage.ShowData(new CourseControl[0]);
            afterStages.Add(afterStage);
        }

        /// <summary>
        /// Reuses the first stage row that held no controls in the loaded course and is not
        /// showing; only when none qualifies is a new row pair appended and activated. Rows removed
        /// after loading with controls are never reused, so their controls are still parked and
        /// dropped on save.
        /// </summary>
        private void AddStage()
        {
            view.RedrawSmoothly(() =>
            {
                bool foundSpare = false;
                for (int i = 0; i < stages.Count; i++)
                {
                    if (stages[i].AddStageIfPossible())
                    {
                        foundSpare = true;
                        break;
                    }
                }
                if (!foundSpare)
                {
                    AddStageControl();
                    stages[stages.Count - 1].AddStageIfPossible();
                }
                Configure();
            });
        }

        /// <summary>
        /// All visibility is recalculated from scratch on each call, inside RedrawSmoothly, so the
        /// order in which the checkboxes changed does not matter.
        /// </summary>
        public void Configure()
        {
            view.RedrawSmoothly(() =>
            {
                freeOrder.Visible = visible;
                freeOrder.Enabled = EnabledInternal;
                freeOrderExplain.Visible = visible && !readOnly;
                // The explanation text follows the free-order checkbox even when the label is
                // hidden.
                freeOrderExplain.Text = freeOrder.Value
                    ? "Stages done in any order can optionally be done multiple times with the best N to count. However it is not possible to do a cumulative result after each stage."
                    : "Stages done in a fixed order must be done once and only once. Optionally you can include the cumulative result after each stage.";
                // Multi-run only applies to free-order stages, so its checkbox is hidden in fixed
                // order, though its value is kept.
                multiRun.Visible = visible && freeOrder.Value;
                multiRun.Enabled = EnabledInternal;
                // The punch window applies only to fixed-order stage starts, and is hidden too
                // when the loaded starts disagree, leaving only the explanation visible.
                startPunchWindow.Visible = visible && !freeOrder.Value && !existingStartPunchWindowMismatch;
                startPunchWindow.Enabled = EnabledInternal;
                startPunchWindowExplain.Visible = visible && !freeOrder.Value;
                if (existingStartPunchWindowMismatch)
                {
                    startPunchWindowExplain.Text = "Existing stage start punch windows do not all match - maintain via Control Masters.";
                }
                else
                {
                    startPunchWindowExplain.Text = "Stage start Control Masters use last punch in this window (optional)";
                }
                stageOptions.Visible = visible;
                stageOptions.Enabled = EnabledInternal;
                addStage.Visible = visible && !readOnly;
                addStage.Enabled = EnabledInternal;
                titles[0].Visible = visible && freeOrder.Value && multiRun.Value;
                titles[1].Visible = visible && freeOrder.Value && multiRun.Value;
                titles[2].Visible = visible && freeOrder.Value && multiRun.Value;
                titles[3].Visible = visible && freeOrder.Value && multiRun.Value && !readOnly;
                // Each section then applies its own rules, reading the values just set on this
                // control.
                foreach (StageControlCourseControls controls in StageControlsInCourseOrder)
                {
                    controls.Configure();
                }
            });
        }

        /// <summary>
        /// Widgets are editable only when the editor is enabled and not read-only.
        /// </summary>
        private bool EnabledInternal
        {
            get
            {
                return enabled && !readOnly;
            }
        }

        /// <summary>
        /// Write-only; every assignment re-runs Configure, so it must not be set before
        /// DelayedBuild.
        /// </summary>
        public bool Enabled
        {
            set
            {
                enabled = value;
                Configure();
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                Configure();
            }
        }

        /// <summary>
        /// Wraps one text box that names a control master by published code. Each instance adds
        /// itself to allControlMasterControls when constructed, so uniqueness checks and multi-use
        /// detection can scan every start and finish box; nothing in this class removes entries,
        /// and hidden boxes are skipped through their Visible checks.
        /// </summary>
        private class ControlMasterControl
        {
            private StageControl stageControl;

            private TextBoxText codeOrDescription;

            public ControlMasterControl(StageControl stageControl, LayoutBase layoutBase, string labelPrefix)
            {
                this.stageControl = stageControl;
                stageControl.allControlMasterControls.Add(this);

                codeOrDescription = new TextBoxText(layoutBase);
                if (!stageControl.readOnly)
                {
                    codeOrDescription.Label = labelPrefix + " Published Code";
                    // Published codes are limited to three characters.
                    codeOrDescription.Length = 3;
                }
                else
                {
                    codeOrDescription.Label = labelPrefix + " Control";
                    codeOrDescription.Required = false;
                    codeOrDescription.Enabled = false;
                }
            }

            /// <summary>
            /// A box can be required only when it is shown and editable, so hidden or read-only
            /// boxes never block validation.
            /// </summary>
            public void Configure(bool visible, bool required)
            {
                codeOrDescription.Visible = visible;
                codeOrDescription.Required = required && visible && !stageControl.readOnly;
                codeOrDescription.Enabled = stageControl.EnabledInternal;
            }

            /// <summary>
            /// A null control clears the box; otherwise read-only mode shows the event's long name
            /// for the course control and edit mode shows the master's published code.
            /// </summary>
            public void ShowData(CourseControl value)
            {
                if (value == null)
                {
                    codeOrDescription.Value = null;
                    return;
                }
                codeOrDescription.Value = stageControl.readOnly
                    ? stageControl.view.DataTableCacheGet<Event>().ControlNamingModel.CourseControlNameLong(value)
                    : value.ControlMaster.PublishedCode;
            }

            /// <summary>
            /// Fails only when both boxes hold the same non-empty text; an empty side always
            /// passes. The error goes on this box only and only if it has none yet, so the first
            /// message set wins. Example: "101" against "101" returns false; "" against "101"
            /// returns true.
            /// </summary>
            public bool ValidateCodeNotTheSameAs(ControlMasterControl other, string validationError)
            {
                bool valid = true;
                if (!string.IsNullOrEmpty(codeOrDescription.Value)
                    && !string.IsNullOrEmpty(other.codeOrDescription.Value)
                    && codeOrDescription.Value == other.codeOrDescription.Value)
                {
                    if (string.IsNullOrEmpty(codeOrDescription.ValidationError))
                    {
                        codeOrDescription.ValidationError = validationError;
                    }
                    valid = false;
                }
                return valid;
            }

            /// <summary>
            /// Compares against every other visible box and stops at the first clash, so at most
            /// one error message is set.
            /// </summary>
            public bool ValidateCodeUnique(string validationError)
            {
                bool valid = true;
                foreach (ControlMasterControl other in stageControl.allControlMasterControls)
                {
                    if (other != this && other.codeOrDescription.Visible
                        && !ValidateCodeNotTheSameAs(other, validationError))
                    {
                        valid = false;
                        break;
                    }
                }
                return valid;
            }

            public bool GotValue()
            {
                return !string.IsNullOrEmpty(codeOrDescription.Value);
            }

            /// <summary>
            /// Finds or creates the master for the typed code and links it to the course control,
            /// then settles station setup for new masters, the description, the cumulative flag and
            /// optionally the punch window, and saves the master last. Warnings go to the shared
            /// saveWarnings list rather than failing the save.
            /// </summary>
            public void SaveControlMasterAndUpdateControlForSave(DataTransaction transaction, CourseControl courseControl,
                string description, bool interim, bool shouldAdjustPunchWindow)
            {
                Event ev = stageControl.view.DataTableCacheGet<Event>();
                ControlMaster controlMaster = ControlMaster.FindOrCreate(ev, this.codeOrDescription.Value);
                courseControl.ControlMaster = controlMaster;
                // Stations are generated only for new masters with a numeric code up to 511.
                // Example: "300" gets a station 300, plus 44 (300 − 256) when SiCard10Or11 cards
                // are allowed; "600" or "A1" get a warning and no stations.
                if (controlMaster.IsNewRecord)
                {
                    int number;
                    if (!int.TryParse(this.codeOrDescription.Value, out number))
                    {
                        stageControl.saveWarnings.Add(this.codeOrDescription.Value + " is non-numeric therefore has not had any station information generated.");
                    }
                    else if (number > 511)
                    {
                        stageControl.saveWarnings.Add(this.codeOrDescription.Value + " is > " + 511 + " therefore has not had any station information generated.");
                    }
                    else
                    {
                        controlMaster.AddStation(new StationConfigCourse(StationMode.TwoWayCommunication, number));
                        if (ev.CardTypesAllowed.HasFlag(CardType.SiCard10Or11) && number > 255)
                        {
                            controlMaster.AddStation(new StationConfigCourse(StationMode.TwoWayCommunication, number - 256));
                        }
                    }
                }
                // First checks whether another visible box in this editor uses the same code,
                // which counts as multiple use.
                bool multiUsedInCourse = false;
                foreach (ControlMasterControl other in stageControl.allControlMasterControls)
                {
                    if (other != this && other.codeOrDescription.Visible && other.codeOrDescription.Value == this.codeOrDescription.Value)
                    {
                        multiUsedInCourse = true;
                        break;
                    }
                }
                List<CourseControl> courseControlsUsingDescription = new List<CourseControl>();
                // For an existing master used only once here, looks at other courses: the first
                // other course found marks it as multi-used and, when course control descriptions
                // are allowed, contributes its controls that use this master. Later courses are
                // not examined because of the break.
                if (!controlMaster.IsNewRecord && !multiUsedInCourse)
                {
                    foreach (Course descriptionUsedCourse in Course.GetCoursesWithControl(controlMaster))
                    {
                        if (descriptionUsedCourse != courseControl.CourseVariant.Course)
                        {
                            multiUsedInCourse = true;
                            if (!ev.ControlNamingModel.AllowCourseControlDescription)
                            {
                                break; // Don't bother to aggregate the course controls, because it doesn't matter.
                            }
                            foreach (CourseVariant variant in descriptionUsedCourse.Variants)
                            {
                                foreach (CourseControl cc in variant.Controls)
                                {
                                    if (cc.ControlMaster == controlMaster)
                                    {
                                        courseControlsUsingDescription.Add(cc);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
                // A matching master description needs no per-control override. A master used only
                // here, or with no description yet, simply takes the new description.
                if (controlMaster.Description == description)
                {
                    courseControl.Description = null;
                }
                else if (!multiUsedInCourse || string.IsNullOrEmpty(controlMaster.Description))
                {
                    controlMaster.Description = description;
                }
                else
                {
                    // Conflicting description - if every other use already has this description, change master description, otherwise override on this one
                    bool allDescriptionsSame = true;
                    if (courseControlsUsingDescription.Count > 0)
                    {
                        allDescriptionsSame = false;
                        foreach (CourseControl cc in courseControlsUsingDescription)
                        {
                            if (cc.Description != description)
                            {
                                allDescriptionsSame = true;
                                break;
                            }
                        }
                    }
                    // When allDescriptionsSame ends false, the other uses lose their overrides and
                    // are saved, and the master takes the new description; otherwise this control
                    // keeps the description as its own override.
                    if (!allDescriptionsSame)
                    {
                        foreach (CourseControl cc in courseControlsUsingDescription)
                        {
                            cc.Description = null;
                            cc.Save(transaction);
                        }
                        courseControl.Description = null;
                        controlMaster.Description = description;
                    }
                    else
                    {
                        // Per-control descriptions need a naming model that allows them, so an
                        // event that uses descriptions without allowing them is switched to the
                        // description/published code/number model and saved, with a warning.
                        if (ev.ControlNamingModel.UseDescription && !ev.ControlNamingModel.AllowCourseControlDescription)
                        {
                            ev.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.DescriptionPublishedCodeNumber);
                            ev.Save(transaction);
                            stageControl.saveWarnings.Add("Course Control descriptions have been turned ON because the same Control Master has been used more than once.");
                        }
                        courseControl.Description = description;
                    }
                }
                // A master used once takes the checkbox value as is. A shared master can be
                // switched on from here but never off; trying to turn it off only adds a warning.
                if (!multiUsedInCourse)
                {
                    controlMaster.InterimResults = interim;
                }
                else if (interim)
                {
                    controlMaster.InterimResults = true;
                }
                else if (controlMaster.InterimResults)
                {
                    stageControl.saveWarnings.Add(description + " is set to cumulative elsewhere so cannot be turned off.");
                }
                // Free-order stages clear the punch window; fixed-order ones take the window box.
                // The master changes only when the times differ; setting a window forces
                // UseMinTimesOverride to false and clearing it sets the override to null.
                if (shouldAdjustPunchWindow)
                {
                    TimeSpan? punchWindow = null;
                    if (!stageControl.freeOrder.Value)
                    {
                        punchWindow = stageControl.startPunchWindow.Value;
                    }
                    if (CommonFunctions.CompareTimes(punchWindow, controlMaster.PunchWindow) != 0)
                    {
                        controlMaster.PunchWindow = punchWindow;
                        controlMaster.UseMinTimesOverride = punchWindow.HasValue ? false : (bool?)null;
                        if (multiUsedInCourse)
                        {
                            stageControl.saveWarnings.Add(description + " has had its punch window adjusted but as it is used in multiple places it should be checked.");
                        }
                    }
                }
                controlMaster.Save(transaction);
            }
        }

        /// <summary>
        /// Base for each section of the course. ShowData receives the section's slice of controls,
        /// Configure sets visibility, and ControlsForSave returns the controls to keep, numbered to
        /// follow lastControlNumber, the number of the last control kept by earlier sections.
        /// </summary>
        private abstract class StageControlCourseControls
        {
            private StageControl stageControl;

            public abstract void ShowData(CourseControl[] controls);

            public abstract void Configure();

            public abstract CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave, CourseControl[] existingControls, int lastControlNumber);

            public StageControlCourseControls(StageControl stageControl)
            {
                this.stageControl = stageControl;
            }

            protected StageControl StageControl
            {
                get
                {
                    return stageControl;
                }
            }

            public virtual bool ExtraValidation()
            {
                return true;
            }

            /// <summary>
            /// New controls just take the number. An existing control that changes number is parked
            /// first, so its move cannot collide with another control still holding the target
            /// number. The published number is set equal to the number.
            /// </summary>
            protected void ChangeControlNumber(DataTransaction transaction, CourseControl courseControl, int newNumber)
            {
                if (!courseControl.IsNewRecord && courseControl.Number != newNumber)
                {
                    // This seems dodgy but it ensures all the undelying bits get updated and no checking rules are flipped unintentionally
                    // Move it out of the way so renaming other controls can't clash with found time zero's
                    SaveControlToDisableChecks(transaction, courseControl);
                }

                courseControl.Number = newNumber;
                courseControl.PublishedNumber = newNumber;
            }

            /// <summary>
            /// Takes the next number from the counter that UpdateCourse resets to -999, so the
            /// first parked control gets -999, the next -998 and so on. Clearing the stage name and
            /// saving at once means the parked control no longer belongs to any stage.
            /// </summary>
            protected void SaveControlToDisableChecks(DataTransaction transaction, CourseControl courseControl)
            {
                // This seems dodgy but it ensures all the undelying bits get updated and no checking rules are flipped unintentionally
                // Move it out of the way so renaming other controls can't clash with found time zero's
                courseControl.Number = stageControl.nextTempImpossibleControlNumber++;
                courseControl.StageName = null;
                courseControl.Save(transaction);
            }
        }

        /// <summary>
        /// Read-only view of the unstaged controls lying between two sections; nothing about them
        /// is edited here, and on save they are only renumbered.
        /// </summary>
        private class LiaisonControls : StageControlCourseControls
        {
            private TextBoxText textBox;
            private Label blankRow;

            private bool gotControls;
            private bool gotLinearControls;

            public LiaisonControls(StageControl stageControl, LayoutBase layoutBase) : base(stageControl)
            {
                textBox = new TextBoxText(layoutBase);
                textBox.Label = "Liaison Control(s)";
                textBox.Required = false;
                textBox.Enabled = false;

                blankRow = new Label(layoutBase);
            }

            /// <summary>
            /// gotLinearControls is true when any control lacks the FreeOrder flag; free-order
            /// validation uses it to find where one run of free-order stages ends.
            /// </summary>
            public override void ShowData(CourseControl[] controls)
            {
                gotControls = controls.Length > 0;
                gotLinearControls = false;
                foreach (CourseControl control in controls)
                {
                    if ((control.ControlType & ControlType.FreeOrder) == 0)
                    {
                        gotLinearControls = true;
                        break;
                    }
                }

                textBox.Value = CommonFunctions.GenericJoin("; ", controls, CourseControlLegend);
            }

            /// <summary>
            /// Appends the formatted excluded-time limit to controls that are not counted but have
            /// a limit on the leg.
            /// </summary>
            private string CourseControlLegend(CourseControl courseControl)
            {
                string result = courseControl.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(courseControl);
                if (courseControl.ExcludeFromTime == CourseControl.LegTimeExcluded.NotCountedButTooMuchTimeMarkedEarlier)
                {
                    result += " (Limit: " + courseControl.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Race, courseControl.ExcludedLimit) + ")";
                }
                return result;
            }

            public bool GotLinearControls
            {
                get
                {
                    return gotLinearControls;
                }
            }

            /// <summary>
            /// Shown only when the loaded slice had controls.
            /// </summary>
            public override void Configure()
            {
                textBox.Visible = StageControl.visible && gotControls;
                blankRow.Visible = textBox.Visible;
            }

            /// <summary>
            /// Renumbers only controls numbered 1 to 999, consecutively after the previous section;
            /// negative pre-start numbers, the journey's 0 and 1000 and post-finish numbers above
            /// 1000 are kept. Example: last number 4 and controls 7 and 8 become 5 and 6; with no
            /// earlier number they start at 1. Returns the same controls, adding or removing none.
            /// </summary>
            public override CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave, CourseControl[] existingControls, int lastControlNumber)
            {
                int nextNumber;
                if (lastControlNumber < 0)
                {
                    nextNumber = 1;
                }
                else
                {
                    nextNumber = lastControlNumber + 1;
                }
                foreach (CourseControl control in existingControls)
                {
                    if (control.Number > 0 && control.Number < 1000)
                    {
                        ChangeControlNumber(transaction, control, nextNumber++);
                    }
                }
                return existingControls; // no change
            }
        }

        /// <summary>
        /// Section for a journey start (number 0) or journey finish (number 1000), each a single
        /// control named by one control master box.
        /// </summary>
        private class JourneyStartOrFinish : StageControlCourseControls
        {
            bool isFinish;

            private ControlMasterControl controlMaster;
            private Label linearHelp;
            private Label blankRow;

            public JourneyStartOrFinish(StageControl stageControl, bool isFinish)
                : base(stageControl)
            {
                this.isFinish = isFinish;
                LayoutPanel controlMasterPanel = new LayoutPanel(stageControl.view, true);
                controlMaster = new ControlMasterControl(stageControl, controlMasterPanel, "Journey " + (isFinish ? "Finish" : "Start"));
                linearHelp = new Label(controlMasterPanel);
                linearHelp.Text = "Leave blank if you wish to use " + (isFinish ? "Last Stage Finish" : "First Stage Start") + ".";
                blankRow = new Label(stageControl.view);
            }

            public override void ShowData(CourseControl[] controls)
            {
                // An empty slice clears the box; more than one control throws an
                // ArgumentException.
                if (controls.Length == 0)
                {
                    controlMaster.ShowData(null);
                    return;
                }
                if (controls.Length > 1)
                {
                    throw new ArgumentException("Cannot have more than one journey start or finish!");
                }
                controlMaster.ShowData(controls[0]);
            }

            /// <summary>
            /// Shown only when the JourneyStartFinish option is ticked. The code is required in
            /// free order; in fixed order it may be left blank, which the help label explains.
            /// </summary>
            public override void Configure()
            {
                bool shouldShow = StageControl.visible && ((StageControl.stageOptions.ValueFlags & StageOptions.JourneyStartFinish) != 0);
                controlMaster.Configure(shouldShow, StageControl.freeOrder.Value);
                linearHelp.Visible = shouldShow && !StageControl.freeOrder.Value;
                blankRow.Visible = shouldShow;
            }

            /// <summary>
            /// With the option on, the code must differ from every other visible start and finish
            /// box in the editor.
            /// </summary>
            public override bool ExtraValidation()
            {
                bool result = base.ExtraValidation();

                if ((StageControl.stageOptions.ValueFlags & StageOptions.JourneyStartFinish) != 0)
                {
                    if (!controlMaster.ValidateCodeUnique("Journey " + (isFinish ? "Finish" : "Start") + " must be unique for the course."))
                    {
                        result = false;
                    }
                }

                return result;
            }

            /// <summary>
            /// With the option off or the box empty, nothing is returned, so an existing journey
            /// control is deleted by UpdateCourse. Otherwise the first existing control is reused
            /// or a new one is made; new or free-order controls become Linear, the number is set to
            /// 0 or 1000, and the master is saved never cumulative and without punch window
            /// changes.
            /// </summary>
            public override CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave,
                CourseControl[] existingControls, int lastControlNumber)
            {
                if ((StageControl.stageOptions.ValueFlags & StageOptions.JourneyStartFinish) == 0 || !controlMaster.GotValue())
                {
                    return new CourseControl[0];
                }
                else
                {
                    List<CourseControl> result = new List<CourseControl>(existingControls);
                    if (result.Count == 0)
                    {
                        result.Add(new CourseControl(courseForSave.OnlyVariant));
                    }
                    if (result[0].IsNewRecord || (result[0].ControlType & ControlType.FreeOrder) > 0)
                    {
                        result[0].ControlType = ControlType.Linear;
                    }
                    result[0].Number = isFinish ? 1000 : 0;
                    controlMaster.SaveControlMasterAndUpdateControlForSave(transaction, result[0], "Journey " + (isFinish ? "Finish" : "Start"), false, false);
                    return result.ToArray();
                }
            }
        }

        /// <summary>
        /// One stage row: name, runs to count, maximum runs, cumulative flag, start and finish
        /// control master boxes, and a read-only list of mid-stage controls. shouldShow marks the
        /// stage as active in the editor; gotControls records that the loaded course had controls
        /// for it.
        /// </summary>
        private class StageControlInner : StageControlCourseControls
        {
            private bool gotControls;

            private TextBoxTime liaisonLimitInfo;

            private TextBoxText stageName;
            private TextBoxInteger stageRunsToCount;
            private TextBoxInteger stageMaximumRuns;
            private CheckBox interim;
            private Button removeStage;

            private ControlMasterControl startControlMaster;
            private TextBoxText midStageControls;
            private ControlMasterControl finishControlMaster;

            private Label blankRow;

            private bool shouldShow;

            public StageControlInner(StageControl stageControl, LayoutBase layoutBase)
                : base(stageControl)
            {
                liaisonLimitInfo = new TextBoxTime(layoutBase);
                liaisonLimitInfo.Label = "Liaison Limit";
                liaisonLimitInfo.Required = false;
                liaisonLimitInfo.Enabled = false;

                LayoutPanel stageControlsPanel = new LayoutPanel(layoutBase, true);
                stageName = new TextBoxText(stageControlsPanel);
                stageName.Label = "Stage Name";
                stageName.Length = 30;
                stageRunsToCount = new TextBoxInteger(stageControlsPanel);
                stageMaximumRuns = new TextBoxInteger(stageControlsPanel);
                stageMaximumRuns.Required = false;
                interim = new CheckBox(stageControlsPanel);
                interim.Text = "Cumulative?";
                removeStage = new Button(stageControlsPanel);
                removeStage.SetImage("Minus.gif");
                removeStage.Text = "Remove Stage";
                removeStage.ClickDelegate = RemoveStage;

                startControlMaster = new ControlMasterControl(stageControl, layoutBase, "Start");
                midStageControls = new TextBoxText(layoutBase);
                midStageControls.Label = "Mid-Stage Controls";
                midStageControls.Enabled = false;
                midStageControls.Required = false;
                finishControlMaster = new ControlMasterControl(stageControl, layoutBase, "Finish");

                blankRow = new Label(layoutBase);
            }

            /// <summary>
            /// Only hides the stage; its controls are parked and dropped when the course is saved,
            /// through ControlsForSave.
            /// </summary>
            private void RemoveStage()
            {
                shouldShow = false;
                StageControl.Configure();
            }

            /// <summary>
            /// Resets every field, then fills from the slice: the first control is the stage start,
            /// the last is the stage finish and carries the runs setup and cumulative flag, and the
            /// ones between are listed as mid-stage controls. Example: four controls give start
            /// [0], mid [1] and [2], finish [3]; a single control fills only the finish box.
            /// </summary>
            public override void ShowData(CourseControl[] controls)
            {
                gotControls = controls.Length > 0;
                shouldShow = false;
                liaisonLimitInfo.Value = null;
                stageName.Value = null;
                stageRunsToCount.Value = null;
                stageMaximumRuns.Value = null;
                interim.Value = false;
                startControlMaster.ShowData(null);
                midStageControls.Value = null;
                finishControlMaster.ShowData(null);

                if (controls.Length > 0)
                {
                    shouldShow = true;

                    // The liaison limit comes from the start control when it is excluded from time
                    // with a limit, and is shown only when set.
                    if (controls[0].ExcludeFromTime == CourseControl.LegTimeExcluded.NotCountedButTooMuchTimeMarkedEarlier)
                    {
                        liaisonLimitInfo.Value = controls[0].ExcludedLimit;
                    }

                    stageName.Value = controls[0].StageName;

                    // Show the void word, if there is one
                    if (StageControl.readOnly && controls[controls.Length - 1].StageConfig != null && !string.IsNullOrEmpty(controls[controls.Length - 1].StageConfig.StageVoidWord)) {
                        stageName.Value = stageName.Value + " " + StageTimeKey.VoidLegend(controls[controls.Length - 1].StageConfig.StageVoidWord);
                    }

                    if (controls[controls.Length - 1].MultiRunConfig != null)
                    {
                        stageRunsToCount.Value = controls[controls.Length - 1].MultiRunConfig.RunsToCount;
                        if (controls[controls.Length - 1].MultiRunConfig.MaximumRuns.HasValue)
                        {
                            stageMaximumRuns.Value = controls[controls.Length - 1].MultiRunConfig.MaximumRuns.Value;
                        }
                    }

                    interim.Value = controls[controls.Length - 1].ControlMaster.InterimResults;
                    if (controls.Length > 1)
                    {
                        startControlMaster.ShowData(controls[0]);
                    }
                    finishControlMaster.ShowData(controls[controls.Length - 1]);

                    List<string> other = new List<string>();
                    for (int i = 1; i < controls.Length - 1; i++)
                    {
                        string legend = controls[i].CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(controls[i]);
                        string timeoutDetails = controls[i].TimeoutDetails;
                        if (!string.IsNullOrEmpty(timeoutDetails))
                        {
                            legend += " " + timeoutDetails;
                        }
                        other.Add(legend);
                    }
                    midStageControls.Value = string.Join("; ", other.ToArray());
                }
            }

            /// <summary>
            /// The local shouldShow combines editor visibility with the stage's own flag. Runs
            /// fields appear only for free order with multi-run, the cumulative checkbox only for
            /// fixed order, and both control master boxes are required whenever shown.
            /// </summary>
            public override void Configure()
            {
                bool shouldShow = this.StageControl.visible && this.shouldShow;

                liaisonLimitInfo.Visible = shouldShow && liaisonLimitInfo.Value.HasValue;

                stageName.Visible = shouldShow;
                stageName.Required = stageName.Visible;
                stageName.Enabled = this.StageControl.EnabledInternal;
                stageRunsToCount.Visible = shouldShow && StageControl.freeOrder.Value && StageControl.multiRun.Value;
                stageRunsToCount.Required = stageRunsToCount.Visible;
                stageRunsToCount.Enabled = this.StageControl.EnabledInternal;
                stageMaximumRuns.Visible = stageRunsToCount.Visible;
                stageMaximumRuns.Enabled = this.StageControl.EnabledInternal;
                interim.Visible = shouldShow && !StageControl.freeOrder.Value;
                interim.Enabled = this.StageControl.EnabledInternal;
                removeStage.Visible = shouldShow && !this.StageControl.readOnly;
                removeStage.Enabled = this.StageControl.EnabledInternal;

                startControlMaster.Configure(shouldShow, true);
                midStageControls.Visible = shouldShow && !string.IsNullOrEmpty(midStageControls.Value);
                finishControlMaster.Configure(shouldShow, true);

                blankRow.Visible = shouldShow;
            }

            /// <summary>
            /// A shown stage needs different start and finish codes. In free order its codes must
            /// also differ from every other shown stage in the same run; a liaison row holding
            /// linear controls ends a run, clearing the list before this stage or stopping the walk
            /// after it. Example: stages A, B, a linear liaison, C: A and B are checked against
            /// each other, C against none.
            /// </summary>
            public override bool ExtraValidation()
            {
                bool result = base.ExtraValidation();

                if (shouldShow)
                {
                    if (!finishControlMaster.ValidateCodeNotTheSameAs(startControlMaster, "Finish must be a different code to the start."))
                    {
                        result = false;
                    }

                    if (StageControl.freeOrder.Value)
                    {
                        List<StageControlInner> prevoiusInFreeOrderSection = new List<StageControlInner>();
                        bool reachedMe = false;
                        foreach (var control in StageControl.StageControlsInCourseOrder)
                        {
                            StageControlInner stageControl = control as StageControlInner;
                            if (stageControl != null)
                            {
                                if (stageControl == this)
                                {
                                    reachedMe = true;
                                }
                                else if (stageControl.shouldShow)
                                {
                                    prevoiusInFreeOrderSection.Add(stageControl);
                                }
                            }
                            LiaisonControls liaisonControls = control as LiaisonControls;
                            if (liaisonControls != null && liaisonControls.GotLinearControls)
                            {
                                if (reachedMe)
                                {
                                    break; // that's enough - we've done everything we need to check.
                                }
                                prevoiusInFreeOrderSection.Clear();
                            }
                        }
                        foreach (StageControlInner previousControl in prevoiusInFreeOrderSection)
                        {
                            if (!startControlMaster.ValidateCodeNotTheSameAs(previousControl.startControlMaster, "Free-order stages may not use the same code twice."))
                            {
                                result = false;
                            }
                            if (!startControlMaster.ValidateCodeNotTheSameAs(previousControl.finishControlMaster, "Free-order stages may not use the same code twice."))
                            {
                                result = false;
                            }
                            if (!finishControlMaster.ValidateCodeNotTheSameAs(previousControl.startControlMaster, "Free-order stages may not use the same code twice."))
                            {
                                result = false;
                            }
                            if (!finishControlMaster.ValidateCodeNotTheSameAs(previousControl.finishControlMaster, "Free-order stages may not use the same code twice."))
                            {
                                result = false;
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// A hidden stage parks all its controls and returns none, so UpdateCourse deletes
            /// them. A shown stage with no controls gets two new ones, start and finish, before
            /// every control is renumbered, given the stage name and switched to match the
            /// free-order setting.
            /// </summary>
            public override CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave,
                CourseControl[] existingControls, int lastControlNumber)
            {
                if (!shouldShow)
                {
                    foreach (CourseControl control in existingControls)
                    {
                        SaveControlToDisableChecks(transaction, control);
                    }
                    return new CourseControl[0];
                }
                else
                {
                    List<CourseControl> result = new List<CourseControl>(existingControls);
                    if (result.Count == 0)
                    {
                        result.Add(new CourseControl(courseForSave.OnlyVariant));
                        result.Add(new CourseControl(courseForSave.OnlyVariant));
                    }
                    // Numbering follows the previous section; with nothing before, it starts at 0
                    // when the journey option is ticked, otherwise at 1.
                    int nextNumber;
                    if (lastControlNumber >= 0)
                    {
                        nextNumber = lastControlNumber + 1;
                    }
                    else if ((StageControl.stageOptions.ValueFlags & StageOptions.JourneyStartFinish) > 0)
                    {
                        nextNumber = 0;
                    }
                    else
                    {
                        nextNumber = 1;
                    }
                    foreach (CourseControl control in result)
                    {
                        ChangeControlNumber(transaction, control, nextNumber++);
                        control.StageName = stageName.Value;
                        // The control type is overwritten only for new controls or those whose
                        // free-order flag disagrees with the setting, so matching controls keep
                        // their existing type.
                        if (StageControl.freeOrder.Value)
                        {
                            if (control.IsNewRecord || (control.ControlType & ControlType.FreeOrder) == 0)
                            {
                                control.ControlType = ControlType.FreeOrder;
                            }
                        }
                        else
                        {
                            if (control.IsNewRecord || (control.ControlType & ControlType.FreeOrder) > 0)
                            {
                                control.ControlType = ControlType.None;
                            }
                        }
                    }

                    // The runs setup lives on the finish control only, and is cleared unless free
                    // order and multi-run are both on.
                    if (!StageControl.freeOrder.Value || !StageControl.multiRun.Value)
                    {
                        result[result.Count - 1].MultiRunConfig = null;
                    }
                    else
                    {
                        result[result.Count - 1].MultiRunConfig = new CourseControlCheckingConfig.CourseControlMultiRun();
                        result[result.Count - 1].MultiRunConfig.RunsToCount = stageRunsToCount.Value.Value;
                        result[result.Count - 1].MultiRunConfig.MaximumRuns = stageMaximumRuns.Value;
                    }

                    // The start master gets a ": START" description, is never cumulative, and
                    // takes the punch window unless the loaded starts disagreed; the finish master
                    // gets ": FINISH" and is cumulative only in fixed order with the checkbox
                    // ticked.
                    startControlMaster.SaveControlMasterAndUpdateControlForSave(transaction, result[0], stageName.Value + ": START", false,
                        !StageControl.existingStartPunchWindowMismatch);
                    finishControlMaster.SaveControlMasterAndUpdateControlForSave(transaction, result[result.Count - 1], stageName.Value + ": FINISH",
                        !StageControl.freeOrder.Value && interim.Value, false);

                    return result.ToArray();
                }
            }

            /// <summary>
            /// Activates this row only if it held no loaded controls and is hidden, returning
            /// whether it did.
            /// </summary>
            public bool AddStageIfPossible()
            {
                if (!gotControls && !shouldShow)
                {
                    shouldShow = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public bool Showing
            {
                get
                {
                    return shouldShow;
                }
            }
        }

        /// <summary>
        /// A null course always qualifies. Otherwise the course must use stages, have at most one
        /// variant and not mix free-order and linear stage controls.
        /// </summary>
        public static bool CanUseStageControl(Course course)
        {
            if (course == null)
            {
                return true; // stage control is now our de facto
            }
            if (!course.UseStages || course.Variants.Length > 1)
            {
                return false;
            }
            if (GetStagesType(course) == StagesType.Mixture)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only controls with a stage name count; a course with no staged controls reports
        /// AllLinear.
        /// </summary>
        private static StagesType GetStagesType(Course course)
        {
            bool gotLinear = false;
            bool gotFreeOrder = false;
            foreach (CourseControl control in course.OnlyVariant.Controls)
            {
                if (!string.IsNullOrEmpty(control.StageName))
                {
                    if ((control.ControlType & ControlType.FreeOrder) == 0)
                    {
                        gotLinear = true;
                    }
                    else
                    {
                        gotFreeOrder = true;
                    }
                }
            }
            if (gotLinear && gotFreeOrder)
            {
                return StagesType.Mixture;
            }
            if (gotFreeOrder)
            {
                return StagesType.AllFreeOrder;
            }
            return StagesType.AllLinear;
        }

        private enum StagesType
        {
            AllLinear,
            AllFreeOrder,
            Mixture,
        }

        private bool visible = true;
        private bool enabled = true;

        /// <summary>
        /// Filled by each ControlMasterControl constructor and scanned for duplicate codes and
        /// multi-use.
        /// </summary>
        private List<ControlMasterControl> allControlMasterControls = new List<ControlMasterControl>();
        private List<string> saveWarnings = new List<string>();

        /// <summary>
        /// Resets to defaults (free order, no multi-run, no options), then reads the settings from
        /// a usable course. Any course, or null, is then cut into sections and each section is
        /// shown its slice.
        /// </summary>
        public void ShowData(Course course)
        {
            startPunchWindow.TimeFormat = view.DataTableCacheGet<CombinedEvent>().TimeFormat(TimeFormatType.Race);
            existingStartPunchWindowMismatch = false;
            freeOrder.Value = true;
            multiRun.Value = false;
            stageOptions.ValueFlags = StageOptions.None;

            if (course != null && CanUseStageControl(course))
            {
                freeOrder.Value = (GetStagesType(course) == StagesType.AllFreeOrder);

                stageOptions.ValueFlags = course.AllStageOptions;

                // The first stage start's master is the reference; any later stage start whose
                // punch window or minimum-times override differs marks a mismatch, and only
                // without one is the shared window shown.
                ControlMaster commonForStarts = null;
                foreach (CourseControl control in course.OnlyVariant.Controls)
                {
                    if (control.IsStageFinish && (control.ControlType & ControlType.FreeOrder) > 0 && control.MultiRunConfig != null)
                    {
                        multiRun.Value = true;
                    }
                    if (control.IsStageStart)
                    {
                        if (commonForStarts == null)
                        {
                            commonForStarts = control.ControlMaster;
                        }
                        else
                        {
                            if (0 == CommonFunctions.CompareTimes(commonForStarts.PunchWindow, control.ControlMaster.PunchWindow)
                                && (commonForStarts.UseMinTimesOverride == control.ControlMaster.UseMinTimesOverride
                                    || (commonForStarts.UseMinTimesOverride == control.ControlMaster.UseMinTimesOverride)))
                            {
                                continue;
                            }
                            else
                            {
                                existingStartPunchWindowMismatch = true;
                            }
                        }
                    }
                }
                if (commonForStarts != null && !existingStartPunchWindowMismatch)
                {
                    startPunchWindow.Value = commonForStarts.PunchWindow;
                }
            }

            // cutUpCourse[i] belongs to forDisplay[i]; both come from the same section order.
            CourseControl[][] cutUpCourse = CutUpCourse(course);
            StageControlCourseControls[] forDisplay = StageControlsInCourseOrder;
            for (int i = 0; i < forDisplay.Length; i++)
            {
                forDisplay[i].ShowData(cutUpCourse[i]);
            }
        }

        /// <summary>
        /// Source of the negative numbers for parked controls, reset by UpdateCourse.
        /// </summary>
        private int nextTempImpossibleControlNumber;

        /// <summary>
        /// First adds stage rows until there are as many as the course has stage names; rows are
        /// never removed, so extras get empty slices. Unstaged controls go by number: below 0
        /// pre-start, 0 journey start, 1000 journey finish, above 1000 post-finish, else after the
        /// latest stage or post-start if no stage yet. Staged controls go to the current stage,
        /// which advances at each stage start. Example: -1, 1 (A start), 2 (A finish), 3, 4 (B
        /// start) give pre-start, A, A, after A, B.
        /// </summary>
        private CourseControl[][] CutUpCourse(Course course)
        {
            if (course != null && course.UseStages)
            {
                while (stages.Count < course.StageNames.Length)
                {
                    AddStageControl();
                }
            }

            Dictionary<StageControlCourseControls, List<CourseControl>> mapToControls = new Dictionary<StageControlCourseControls, List<CourseControl>>();

            foreach (var control in StageControlsInCourseOrder)
            {
                mapToControls.Add(control, new List<CourseControl>());
            }

            if (course != null)
            {
                int stageIndex = -1;
                foreach (CourseControl control in course.OnlyVariant.Controls)
                {
                    if (string.IsNullOrEmpty(control.StageName))
                    {
                        if (control.Number < 0)
                        {
                            mapToControls[preStart].Add(control);
                        }
                        else if (control.Number == 0)
                        {
                            mapToControls[journeyStart].Add(control);
                        }
                        else if (control.Number == 1000)
                        {
                            mapToControls[journeyFinish].Add(control);
                        }
                        else if (control.Number > 1000)
                        {
                            mapToControls[postFinish].Add(control);
                        }
                        else if (stageIndex < 0)
                        {
                            mapToControls[postStart].Add(control);
                        }
                        else
                        {
                            mapToControls[afterStages[stageIndex]].Add(control);
                        }
                    }
                    else
                    {
                        if (control.IsStageStart)
                        {
                            stageIndex++;
                        }
                        mapToControls[stages[stageIndex]].Add(control);
                    }
                }
            }
            // The returned arrays follow the same section order as StageControlsInCourseOrder.
            StageControlCourseControls[] sss = StageControlsInCourseOrder;
            CourseControl[][] result = new CourseControl[sss.Length][];
            for (int i = 0; i < sss.Length; i++)
            {
                result[i] = mapToControls[sss[i]].ToArray();
            }
            return result;
        }

        /// <summary>
        /// Requires at least one shown stage, then runs every section's checks without stopping
        /// early, so each failing box gets its own message.
        /// </summary>
        public bool ExtraValidation()
        {
            bool result = true;

            int showingCount = 0;
            foreach (StageControlInner control in stages)
            {
                if (control.Showing)
                {
                    showingCount++;
                }
            }
            if (showingCount == 0)
            {
                this.addStage.ValidationError = "You must add at least one stage.";
                result = false;
            }

            foreach (StageControlCourseControls controls in StageControlsInCourseOrder)
            {
                if (!controls.ExtraValidation())
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Clears warnings and resets the parking counter before any control is parked, stores the
        /// options, then cuts the course as currently saved and lets each section return its
        /// controls in course order.
        /// </summary>
        public void UpdateCourse(DataTransaction transaction, Course courseForSave)
        {
            this.saveWarnings.Clear();
            this.nextTempImpossibleControlNumber = -999;
            courseForSave.AllStageOptions = stageOptions.ValueFlags;
            CourseControl[][] cutUpCourse = CutUpCourse(courseForSave);
            StageControlCourseControls[] forDisplay = StageControlsInCourseOrder;
            List<CourseControl> allFound = new List<CourseControl>();
            for (int i = 0; i < forDisplay.Length; i++)
            {
                // Each section continues from the number of the last control kept so far, or -1
                // when none has been kept yet.
                int lastNumberSoFar = -1;
                if (allFound.Count > 0)
                {
                    lastNumberSoFar = allFound[allFound.Count - 1].Number;
                }
                allFound.AddRange(forDisplay[i].ControlsForSave(transaction, courseForSave,
                    cutUpCourse[i], lastNumberSoFar));
            }
            // Controls that no section returned, including parked ones, are deleted; a new course
            // has nothing to delete.
            if (!courseForSave.IsNewRecord)
            {
                foreach (CourseControl old in courseForSave.OnlyVariant.Controls)
                {
                    if (!allFound.Contains(old))
                    {
                        old.Delete(transaction);
                    }
                }
            }
            if (courseForSave.GetStageOption(StageOptions.JourneyStartFinish) && courseForSave.OnlyVariant.FinishControl == null)
            {
                // In this case we want to make sure the last control is a finish (else there won;t be a lap).
                CourseControl[] controls = courseForSave.OnlyVariant.Controls;
                // Walks backwards and turns the last control numbered below 1000 into 1000.
                for (int i = controls.Length - 1; i >= 0; i--)
                {
                    if (controls[i].Number < 1000)
                    {
                        controls[i].Number = 1000;
                        break;
                    }
                }
            }

            // In fixed order, warns about each cumulative master whose interim results number on
            // the course is missing or differs from the control's number.
            if (!this.freeOrder.Value)
            {
                foreach (CourseControl control in courseForSave.OnlyVariant.Controls)
                {
                    if (control.ControlMaster.InterimResults)
                    {
                        int? allocatedNumber = courseForSave.InterimResultsCourseControlNumber(control.ControlMaster);
                        if (!allocatedNumber.HasValue || allocatedNumber.Value != control.Number)
                        {
                            saveWarnings.Add(control.ControlMaster.Event.ControlNamingModel.CourseControlNameLong(control)
                                + " is flagged for cumulative but interim results are not possible.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of the warnings from the latest UpdateCourse; the list is cleared at the
        /// start of the next one.
        /// </summary>
        public string[] SaveWarnings
        {
            get
            {
                return this.saveWarnings.ToArray();
            }
        }
    }
}
