/*
 * Edits the list of discipline sections in a course variant's multi-discipline score config. Each
 * section is held by a DisciplineControl with a name, attempt and control counts, and an optional
 * time limit with a penalty. DisciplineControls are never taken out of the list: hiding one clears
 * it, Add reuses hidden ones, and only visible ones are read back. OpenViewShowData shows one
 * control per saved discipline, creating more as needed and hiding the rest. SaveQuestions warns
 * about disciplines still used by course controls but no longer present, and SaveCommand replaces
 * the config inside a transaction. The view is only offered for a course with one variant that
 * accepts this element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using CourseVariantConfig = GaldaVio.SiTimingBase.CourseVariantConfig;

namespace GaldaVio.SiTiming
{
    public class MultiDisciplineScoreConfigView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ISaveView
    {
        private LayoutPanel disciplineControlsPanel;
        /// <summary>
        /// Every DisciplineControl created so far, in display order; each constructor appends
        /// itself here and the list only grows.
        /// </summary>
        private List<DisciplineControl> disciplineControls;

        public MultiDisciplineScoreConfigView(SiTiming application, View parentView) : base(application, parentView) { }

        protected override void DelayedBuild()
        {
            disciplineControlsPanel = new LayoutPanel(this, false);
            disciplineControls = new List<DisciplineControl>();

            Button add = new Button(this);
            add.Text = "Add";
            add.SetImage("Plus.gif");
            add.ClickDelegate = this.Add;
        }

        public override string GetName() { return "Multi-Discipline Settings"; }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();

            Course course = DataTableCacheGet.CourseVariant.Course;
            // Keeps the base result unless the course has more than one variant, or its only
            // variant does not accept a MultiDisciplineScoreConfig, in which case the view is
            // refused.
            if ((course.Variants.Length > 1) || !(course.OnlyVariant.CourseVariantConfigElementApplies(typeof(CourseVariantConfig.MultiDisciplineScoreConfig))))
            {
                result = false;
            }

            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            CourseVariant courseVariant = DataTableCacheGet.CourseVariant;

            // With no saved config every existing control is hidden, which also clears its inputs.
            if (courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig == null)
            {
                foreach (DisciplineControl dc in disciplineControls)
                {
                    dc.Visible = false;
                }
            }
            else
            {
                // Enable / configure the controls we have
                for (int i = 0; i < courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline.Length; i++)
                {
                    // The constructor adds the new control to disciplineControls, so index i
                    // exists once it returns; the list grows one step at a time alongside i.
                    // Example: three saved disciplines and one existing control create two new
                    // ones at i = 1 and i = 2.
                    if (i == disciplineControls.Count)
                    {
                        new DisciplineControl(this);
                    }

                    // Setting Config fills the inputs and shows or hides the time-limit fields to
                    // match.
                    disciplineControls[i].Config = courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline[i];
                    disciplineControls[i].Visible = true;
                }

                // Hide any controls which are extra, if there are any
                for (int i = courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline.Length; i < disciplineControls.Count; i++)
                {
                    // Hiding clears the inputs, so leftover controls carry no old values into
                    // SaveCommand.
                    disciplineControls[i].Visible = false;
                }
            }
        }

        private void Add()
        {
            RedrawSmoothly(delegate()
            {
                // dc is reset to null on every visible control, so it ends as the first hidden
                // control after the last visible one. Example: visible, hidden, visible, hidden,
                // hidden picks the fourth, and the new section appears after the last visible one.
                DisciplineControl dc = null;
                foreach (DisciplineControl cc in this.disciplineControls)
                {
                    if (cc.Visible)
                    {
                        dc = null;
                    }
                    else if (dc == null)
                    {
                        dc = cc;
                    }
                }

                // When no hidden control follows the visible ones, a new one is appended to the
                // panel and to the list.
                if (dc == null)
                {
                    dc = new DisciplineControl(this);
                }

                // Setting Visible also runs ConfigureControls, so a reused, cleared control gets
                // its fields shown and marked required again.
                dc.Visible = true;
            });
        }

        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                // Starts from the base class questions and adds one question per discipline that
                // needs a warning.
                List<MultipleQuestion> result = new List<MultipleQuestion>(base.SaveQuestions);

    			CourseVariant courseVariant = DataTableCacheGet.CourseVariant;
                if (courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
                {
                    List<string> existingDisciplines = new List<string>();
                    // Collects saved discipline names that at least one course control refers to;
                    // a control with an empty Discipline never matches.
                    foreach (CourseVariantConfig.MultiDisciplineScoreConfigDiscipline discipline in courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline)
                    {
                        bool applies = false;
                        foreach (CourseControl control in courseVariant.Controls)
                        {
                            if (!string.IsNullOrEmpty(control.Discipline) &&
                                (control.Discipline == discipline.Name))
                            {
                                applies = true;
                                break;
                            }
                        }

                        if (applies)
                        {
                            existingDisciplines.Add(discipline.Name);
                        }
                    }

                    // Each visible control removes one matching name, so any name left over is
                    // used on controls but no longer configured. Example: saved A and B are both
                    // used on controls and the user removes B, so one question is asked, about B.
                    foreach (DisciplineControl dc in disciplineControls)
                    {
                        string name = dc.Config.Name;
                        if (dc.Visible && existingDisciplines.Contains(name))
                        {
                            existingDisciplines.Remove(name);
                        }
                    }

                    foreach (string name in existingDisciplines)
                    {
                        result.Add(new MultipleQuestion(name + " exists on control(s) but has been removed. Continue?", true));
                    }
                }

                return result.ToArray();
            }
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(SaveCommand);
        }

        private void SaveCommand(DataTransaction transaction)
        {
            CourseVariant courseVariant = DataTableCacheGet.CourseVariant;

            // Visible controls become the new disciplines in list order; hidden ones are dropped.
            List<CourseVariantConfig.MultiDisciplineScoreConfigDiscipline> disciplines = new List<CourseVariantConfig.MultiDisciplineScoreConfigDiscipline>();
            foreach (DisciplineControl dc in disciplineControls)
            {
                if (dc.Visible)
                {
                    disciplines.Add(dc.Config);
                }
            }

            // A new config object is built and only its Discipline is set; with no visible
            // controls it holds an empty array rather than becoming null.
            courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig = new CourseVariantConfig.MultiDisciplineScoreConfig();
            courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline = disciplines.ToArray();
            courseVariant.Save(transaction);
        }

        /// <summary>
        /// Inputs for one discipline section, laid out in a bordered panel, with a blank spacer row
        /// added to the view's panel.
        /// </summary>
        class DisciplineControl
        {
            MultiDisciplineScoreConfigView view;

            private TextBoxText name;
            private Button remove;
            private SpinBox minAttempts;
            private SpinBox maxAttempts;
            private SpinBox minControls;
            private CheckBox timeLimitApplies;
            private TextBoxTime timeLimit;
            private TextBoxDecimal timeLimitPenalty;
            private Label blankRow;
            /// <summary>
            /// Starts true, matching the freshly built inputs, which are shown.
            /// </summary>
            private bool visible = true;

            public DisciplineControl(MultiDisciplineScoreConfigView view)
            {
                this.view = view;
                // Registering here lets callers create a control with new and then index it in
                // disciplineControls.
                this.view.disciplineControls.Add(this);

                LayoutPanel all = new LayoutPanel(this.view.disciplineControlsPanel, false);
                all.Border = true;

                LayoutPanel header = new LayoutPanel(all, true);
                name = new TextBoxText(header);
                name.Label = "Section";
                name.Length = 10;
                remove = new Button(header);
                remove.Text = "Remove";
                remove.SetImage("Minus.gif");
                remove.ClickDelegate = this.Remove;


                LayoutPanel others = new LayoutPanel(all, true);
                minAttempts = new SpinBox(others);
                minAttempts.SetRange(1, 0, 99, 1);
                minAttempts.Text = "Min Attempts";
                maxAttempts = new SpinBox(others);
                maxAttempts.SetRange(1, 0, 99, 1);
                maxAttempts.Text = "Max Attempts";
                minControls = new SpinBox(others);
                minControls.SetRange(1, 0, 192, 1);
                minControls.Text = "Min Controls";
                timeLimitApplies = new CheckBox(others);
                timeLimitApplies.Text = "Time Limit?";
                timeLimitApplies.ChangeDelegate = this.ChangeTimeLimitApplies;
                timeLimit = new TextBoxTime(all);
                timeLimit.Label = "Time Limit";
                timeLimitPenalty = new TextBoxDecimal(all);
                timeLimitPenalty.Label = "Penalty";

                blankRow = new Label(this.view.disciplineControlsPanel);
            }

            private void Remove()
            {
                // Removal only hides the section; the control stays in the list so Add can reuse
                // it.
                this.view.RedrawSmoothly(delegate() { this.Visible = false; });
            }

            private void ChangeTimeLimitApplies()
            {
                ConfigureControls();
            }

            public bool Visible
            {
                get { return this.visible; }
                set
                {
                    this.visible = value;
                    // A hidden section is cleared so that, when Add reuses it, it starts empty.
                    if (!value)
                    {
                        this.name.Clear();
                        this.minAttempts.Clear();
                        this.maxAttempts.Clear();
                        this.minControls.Clear();
                        this.timeLimitApplies.Clear();
                        this.timeLimit.Clear();
                        this.timeLimitPenalty.Clear();
                    }

                    ConfigureControls();
                }
            }

            private void ConfigureControls()
            {
                // Hidden sections are not required, and the time limit and penalty are shown and
                // required only while the checkbox is ticked.
                this.name.Required = visible;
                this.name.Visible = visible;
                this.minAttempts.Visible = visible;
                this.maxAttempts.Visible = visible;
                this.minControls.Visible = visible;
                this.timeLimitApplies.Visible = visible;
                this.timeLimit.Visible = visible && timeLimitApplies.Value;
                this.timeLimit.Required = this.timeLimit.Visible;
                this.timeLimitPenalty.Visible = visible && timeLimitApplies.Value;
                this.timeLimitPenalty.Required = this.timeLimitPenalty.Visible;
                this.remove.Visible = visible;
                this.blankRow.Visible = visible;
            }

            public CourseVariantConfig.MultiDisciplineScoreConfigDiscipline Config
            {
                get
                {
                    CourseVariantConfig.MultiDisciplineScoreConfigDiscipline result = new CourseVariantConfig.MultiDisciplineScoreConfigDiscipline();
                    // The name is trimmed, so SaveQuestions compares names without surrounding
                    // spaces.
                    result.Name = this.name.Value.Trim();
                    result.MinAttempts = minAttempts.Value;
                    result.MaxAttempts = maxAttempts.Value;
                    result.MinControls = minControls.Value;

                    // With the box unticked TimeLimit stays null, and the setter reads that back
                    // as unticked.
                    if (this.timeLimitApplies.Value)
                    {
                        result.TimeLimit = new CourseVariantConfig.MultiDisciplineScoreConfigDisciplineTimeLimit();
                        // Reading .Value expects a time and a penalty to be present;
                        // ConfigureControls marks both required while the checkbox is ticked.
                        result.TimeLimit.Time = timeLimit.Value.Value;
                        result.TimeLimit.Penalty = timeLimitPenalty.Value.Value;
                    }

                    return result;
                }

                set
                {
                    name.Value = value.Name;
                    minAttempts.Value = value.MinAttempts;
                    maxAttempts.Value = value.MaxAttempts;
                    minControls.Value = value.MinControls;

                    // A null TimeLimit unticks the box, and the time and penalty inputs keep
                    // whatever they held.
                    timeLimitApplies.Value = (value.TimeLimit != null);
                    if (value.TimeLimit != null)
                    {
                        timeLimit.Value = value.TimeLimit.Time;
                        timeLimitPenalty.Value = value.TimeLimit.Penalty;
                    }

                    // Shows or hides the time-limit inputs to match the checkbox just set.
                    ConfigureControls();
                }
            }
        }
    }
}
