/*
 * Provides course/class selectors for results across combined events and multi-panel selection.
 * CombinedEventClassSelectionHelper caches the event's class and course arrays, and
 * CombinedEventClassResultsSelectionControl shows them in one drop-down, refreshing category and
 * handicap options on each pick. MultiSelectControl keeps a visibility flag for each panel and
 * places the "Select Courses"/"Select Classes" heading. CourseClassMultiSelectControl gives each
 * panel a check-box list over the same items and reports the picks per visible panel or merged
 * without duplicates. ResultsMultiSelectControl holds the event-wide category, handicap and
 * eligibility options, which CourseClassResultsMultiSelectControl configures and shows next to the
 * panels.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

using GaldaVio.Base;
using GaldaVio.Data;

using GaldaVio.WinBase;

using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Both arrays stay null until GetCourses runs, so it must be called before anything reads
    /// AllClasses or AllCourses. Calling it again reloads both arrays from the current event.
    /// </summary>
    public class CombinedEventClassSelectionHelper<T> where T : DataTableCacheGetEvent
    {
        private View<SiTiming, SiTimingDatabase, T> view;

        private CombinedEventClass[] allClasses;
        private CombinedEventClass[] allCourses;

        public CombinedEventClassSelectionHelper(View<SiTiming, SiTimingDatabase, T> view)
        {
            this.view = view;
        }

        public void GetCourses()
        {
            // The same query runs twice; its boolean argument decides whether the result is stored
            // as the class list (false) or the course list (true).
            allClasses = CombinedEventClass.GetCoursesClassesForResults(view.DataTableCacheGet.Event, false).ReturnValue;
            allCourses = CombinedEventClass.GetCoursesClassesForResults(view.DataTableCacheGet.Event, true).ReturnValue;
        }

        public CombinedEventClass[] AllClasses
        {
            get { return allClasses; }
        }

        public CombinedEventClass[] AllCourses
        {
            get { return allCourses; }
        }
    }

    /// <summary>
    /// A single drop-down of combined-event courses or classes, together with a
    /// category/eligibility/handicap group driven by the chosen entry.
    /// </summary>
    public class CombinedEventClassResultsSelectionControl : CourseBasedControl
    {
        private CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;

        private DropDownList<CombinedEventClass> courseClass;
        private ResultsSelectionSingleControl resultsSelectionSingleControl;

        public CombinedEventClassResultsSelectionControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper) : base(view, true)
        {
            this.combinedEventClassSelectionHelper = combinedEventClassSelectionHelper;

            courseClass = new DropDownList<CombinedEventClass>(view);
            // The drop-down has no blank option, which keeps a course or class selected whenever
            // entries exist.
            courseClass.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            courseClass.ChangeDelegate = ChangeCourseClassInternal;

            resultsSelectionSingleControl = new ResultsSelectionSingleControl(view);
        }

        public ResultsSelectionSingleControl Selections
        {
            get { return resultsSelectionSingleControl; }
        }

        /// <summary>
        /// The order matters. The base unticks the course-based box, the list is then filled,
        /// categories and handicap are computed from the selected entry, and finally the category
        /// label and eligibility options are set.
        /// </summary>
        protected override void DoConfigure()
        {
            base.DoConfigure();

            RefreshCourseClassList();
            RefreshCategoriesAndHandicapResults();

            resultsSelectionSingleControl.ConfigureIndividual();
        }

        protected override void SetVisible()
        {
            base.SetVisible();

            resultsSelectionSingleControl.SetVisible(Visible);
        }

        /// <summary>
        /// The check box is offered only when the cached class array contains at least one true
        /// class.
        /// </summary>
        protected override bool ShowCourseBased
        {
            get { return CombinedEventClass.AnyTrueClasses(combinedEventClassSelectionHelper.AllClasses); }
        }

        /// <summary>
        /// Runs when the control is configured and when the course-based box is toggled, swapping
        /// the label and the data between courses and classes.
        /// </summary>
        public override void RefreshCourseClassList()
        {
            if (CourseBased)
            {
                courseClass.Label = "Course";
                courseClass.SetDataDirect(combinedEventClassSelectionHelper.AllCourses);
            }
            else
            {
                courseClass.Label = "Class";
                courseClass.SetDataDirect(combinedEventClassSelectionHelper.AllClasses);
            }

        }

        /// <summary>
        /// Uses the selected entry only and has no event-wide fallback, so with nothing selected
        /// the categories are empty and handicap is off. The inner inputs are shown according to
        /// their content without consulting this control's Visible flag.
        /// </summary>
        void RefreshCategoriesAndHandicapResults()
        {
            if (CombinedEventClass != null && CombinedEventClass.CombinedEvent.CategoryResultsType != null)
            {
                resultsSelectionSingleControl.RefreshCategories(CategoryResultsCategories.GetCategories(CombinedEventClass));
            }
            else
            {
                resultsSelectionSingleControl.RefreshCategories(new CategoryResultsCategories[] { });
            }

            if (CombinedEventClass != null && HandicapTypeHelper.HandicapResultsApply(CombinedEventClass) == HandicapTypeHelper.HandicapResultType.Standard)
            {
                resultsSelectionSingleControl.ConfigureHandicapResults(HandicapTypeHelper.HandicapName(CombinedEventClass));
            }
            else
            {
                resultsSelectionSingleControl.ConfigureHandicapResults(null);
            }

            resultsSelectionSingleControl.SetVisible(true);
        }

        /// <summary>
        /// The options are refreshed before the listener is called, so Selections already reflects
        /// the new course or class.
        /// </summary>
        private void ChangeCourseClassInternal()
        {
            RefreshCategoriesAndHandicapResults();

            if (ChangeCourseClasses != null)
            {
                ChangeCourseClasses();
            }
        }

        public CombinedEventClass CombinedEventClass
        {
            get { return courseClass.Value; }
        }
    }

    /// <summary>
    /// Each panel has one entry in visibles, so PanelCount equals the length of that list. The
    /// constructor creates panel 0 through the virtual CreatePanel, which means a subclass override
    /// runs before the subclass constructor body.
    /// </summary>
    public abstract class MultiSelectControl : CourseBasedControl
    {
        private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;

        /// <summary>
        /// The separate heading shown when more than one panel is visible.
        /// </summary>
        private Label labelMultiplePanels;         // "Select Courses"/"Select Classes" label. Only visible if > 1 panel.

        private LayoutPanel selectorRow;
        private Label panelSpacerLabel;

        /// <summary>
        /// One flag per panel, indexed by panel number. A panel is shown only when its flag and the
        /// control's Visible are both true.
        /// </summary>
        private List<bool> visibles;

        public MultiSelectControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, bool isResults) : base(view, isResults)
        {
            this.view = view;

            labelMultiplePanels = new Label(view);

            visibles = new List<bool>();
            selectorRow = new LayoutPanel(view, true);
            panelSpacerLabel = new Label(selectorRow);
            panelSpacerLabel.Visible = false;

            CreatePanel();
        }

        public virtual void CreatePanel()
        {
            visibles.Add(true);
        }

        protected LayoutPanel SelectorRow
        {
            get { return selectorRow; }
        }

        /// <summary>
        /// selectorNo must be below PanelCount, otherwise the List indexer throws. Panels and
        /// labels are then reapplied at once.
        /// </summary>
        public void SetCourseClassSelectorVisible(int selectorNo, bool visible)
        {
            visibles[selectorNo] = visible;
            ConfigurePanels();
        }

        public void InternalChangeCourseClasses()
        {
            if (ChangeCourseClasses != null)
            {
                ChangeCourseClasses();
            }
        }

        protected void ConfigurePanels()
        {
            for (int index = 0; index < PanelCount; index++)
            {
                SetCourseClassPanelVisible(index, (Visible && visibles[index]));
            }

            UpdateLabels();
        }

        /// <summary>
        /// With exactly one visible panel, the heading becomes panel 0's own label and the separate
        /// heading is hidden. With two or more, the separate heading is shown and panel 0's label
        /// is blank. For example, two visible course panels show a separate "Select Courses"
        /// heading and an empty label on panel 0.
        /// </summary>
        protected void UpdateLabels()
        {
            string label;
            if (CourseBased)
            {
                label = "Select Courses";
            }
            else
            {
                label = "Select Classes";
            }
            labelMultiplePanels.Text = label;
            labelMultiplePanels.Visible = (PanelsVisibleCount > 1);

            SetCourseClassPanelLabel(0, (PanelsVisibleCount == 1 ? label : String.Empty));
        }

        public int PanelCount
        {
            get { return visibles.Count; }
        }

        protected bool PanelVisible(int panelNo)
        {
            return visibles[panelNo];
        }

        /// <summary>
        /// Returns 0 while the control is hidden. In that case UpdateLabels hides the separate
        /// heading and blanks panel 0's label.
        /// </summary>
        protected int PanelsVisibleCount
        {
            get
            {
                if (!Visible)
                {
                    return 0;
                }
                
                int visibleCount = 0;
                foreach (bool visible in visibles)
                {
                    if (visible)
                    {
                        visibleCount++;
                    }
                }

                return visibleCount;
            }
        }

        protected override void SetVisible()
        {
            base.SetVisible();

            ConfigurePanels();
        }

        // Provided to allow changing of label text by consumer of the control
        public Label[] PanelSpacerLabels
        {
            get { return new Label[] { panelSpacerLabel }; }
        }

        protected abstract void SetCourseClassPanelVisible(int panelNo, bool visible);
        protected abstract void SetCourseClassPanelLabel(int panelNo, string label);
    }

    /// <summary>
    /// Event-wide results options for multi-panel selection: category results, handicap results and
    /// eligibility, each with its own change callback.
    /// </summary>
    public class ResultsMultiSelectControl
    {
        public delegate void ChangeCategoryResultsDelegate();
        public delegate void ChangeHandicapResultsDelegate();
        public delegate void ChangeEligibilityDelegate();

        private ChangeCategoryResultsDelegate changeCategoryResultsDelegate;
        private ChangeHandicapResultsDelegate changeHandicapResultsDelegate;
        private ChangeEligibilityDelegate changeEligibilityDelegate;

        private bool gotCategoryResults;
        private bool gotHandicapResults;

        private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;

        private CheckBox categoryResults;
        private CheckBox handicapResults;
        private DropDownList<EligibilityFieldResult> eligibility;

        public ResultsMultiSelectControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view)
        {
            this.view = view;

            categoryResults = new CheckBox(view);
            categoryResults.ChangeDelegate = InternalChangeCategoryResults;
            handicapResults = new CheckBox(view);
            handicapResults.Text = "Handicap Results";
            handicapResults.ChangeDelegate = InternalChangeHandicapResults;
            eligibility = new DropDownList<EligibilityFieldResult>(view);
            eligibility.BlankMode = DropDownListBlankMode.AddBlankOption;
            eligibility.Label = "Eligibility";
            eligibility.Required = false;
            eligibility.ChangeDelegate = InternalChangeEligibility;
        }

        /// <summary>
        /// Both check boxes are unticked on every configure. Category results are offered only when
        /// the event has both a category type and a category results type. Handicap results are
        /// offered when any handicap configuration exists.
        /// </summary>
        public void Configure()
        {
            Event _event = view.DataTableCacheGet.Event;

            categoryResults.Value = false;
            if (_event.CombinedEvent.CategoryType != null)
            {
                // The text is updated only when a category type exists; otherwise the previous
                // text is kept.
                categoryResults.Text = _event.CombinedEvent.CategoryType.Label + " Results";
            }
            gotCategoryResults = (_event.CombinedEvent.CategoryType != null) && (_event.CombinedEvent.CategoryResultsType != null);

            handicapResults.Value = false;
            gotHandicapResults = _event.CombinedEvent.AnyGotHandicapTypeConfig;

            eligibility.Data = CourseClassSelectionControlHelper.EligibilityData(_event.CombinedEvent);
        }

        public ChangeCategoryResultsDelegate ChangeCategoryResults
        {
            set { changeCategoryResultsDelegate = value; }
        }

        void InternalChangeCategoryResults()
        {
            if (changeCategoryResultsDelegate != null)
            {
                changeCategoryResultsDelegate();
            }
        }

        /// <summary>
        /// Reports false whenever category results are not offered, even if the box is ticked.
        /// </summary>
        public bool CategoryResults
        {
            get { return gotCategoryResults && categoryResults.Value; }
        }

        public ChangeHandicapResultsDelegate ChangeHandicapResults
        {
            set { changeHandicapResultsDelegate = value; }
        }

        void InternalChangeHandicapResults()
        {
            if (changeHandicapResultsDelegate != null)
            {
                changeHandicapResultsDelegate();
            }
        }

        public bool HandicapResults
        {
            get { return gotHandicapResults && handicapResults.Value; }
        }

        public ChangeEligibilityDelegate ChangeEligibility
        {
            set { changeEligibilityDelegate = value; }
        }

        void InternalChangeEligibility()
        {
            if (changeEligibilityDelegate != null)
            {
                changeEligibilityDelegate();
            }
        }

        public EligibilityFieldResult Eligibility
        {
            get { return eligibility.Value; }
        }

        /// <summary>
        /// Eligibility is shown only when the event supplies eligibility options.
        /// </summary>
        public void SetVisible(bool visible)
        {
            categoryResults.Visible = (visible && gotCategoryResults);
            handicapResults.Visible = (visible && gotHandicapResults);
            eligibility.Visible = (visible && eligibility.Data.Length > 0);
        }
    }

    // Course Class multiple selectors
    public class CourseClassMultiSelectControl : MultiSelectControl, IControl
    {
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        /// <summary>
        /// Initialised at declaration because the base constructor calls CreatePanel, which adds to
        /// this list before this constructor's body runs.
        /// </summary>
        private List<CheckBoxList<ICourseClass>> courseClasses = new List<CheckBoxList<ICourseClass>>();

        public CourseClassMultiSelectControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper, bool isResults) : base(view, isResults)
        {
            this.courseClassSelectionHelper = courseClassSelectionHelper;
        }

        protected override void DoConfigure()
        {
            base.DoConfigure();

            RefreshCourseClassList();
        }

        protected override bool ShowCourseBased
        {
            get { return Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses); }
        }

        /// <summary>
        /// A new panel copies panel 0's data, so every panel offers the same courses or classes.
        /// </summary>
        public override void CreatePanel()
        {
            base.CreatePanel();

            CheckBoxList<ICourseClass> courseClass = new CheckBoxList<ICourseClass>(SelectorRow, CheckBoxListStyle.SelectAllExpanded);
            courseClass.ChangeDelegate = InternalChangeCourseClasses;
            courseClass.MaxHeight = 250;
            if (courseClasses.Count > 0)
            {
                courseClass.Data = courseClasses[0].Data;
            }
            courseClasses.Add(courseClass);
        }

        /// <summary>
        /// All panels receive the same new entries, each named after its course or class, and every
        /// box is unticked. Switching between courses and classes therefore discards earlier ticks.
        /// </summary>
        public override void RefreshCourseClassList()
        {
            UpdateLabels();

            ICourseClass[] applicable;
            if (CourseBased)
            {
                applicable = courseClassSelectionHelper.ApplicableCourses;
            }
            else
            {
                applicable = courseClassSelectionHelper.ApplicableClasses;
            }

            CheckBoxList<ICourseClass>.CheckBoxListData[] course = new CheckBoxList<ICourseClass>.CheckBoxListData[applicable.Length];
            for (int index = 0; index < course.Length; index++)
            {
                course[index] = new CheckBoxList<ICourseClass>.CheckBoxListData(applicable[index].Name, applicable[index], false);
            }

            foreach (CheckBoxList<ICourseClass> courseClass in courseClasses)
            {
                courseClass.Data = course;
                courseClass.SetAllValues(false);
            }
        }

        protected override void SetCourseClassPanelVisible(int panelNo, bool visible) { courseClasses[panelNo].Visible = visible; }
        protected override void SetCourseClassPanelLabel(int panelNo, string label) { courseClasses[panelNo].Label = label; }

        /// <summary>
        /// Reads panel 0 only, whatever its visibility.
        /// </summary>
        public ICourseClass[] Value
        {
            get { return courseClasses[0].Value; }
        }

        /// <summary>
        /// Includes only panels whose own flag is set, in panel order. For example, with flags
        /// [true, false, true] it returns two arrays, from panels 0 and 2.
        /// </summary>
        public ICourseClass[][] Values
        {
            get
            {
                List<ICourseClass[]> values = new List<ICourseClass[]>();

                for (int panelNo = 0; panelNo < PanelCount; panelNo++)
                {
                    if (PanelVisible(panelNo))
                    {
                        values.Add(courseClasses[panelNo].Value);
                    }
                }

                return values.ToArray();
            }
        }

        /// <summary>
        /// Merges the visible panels' picks in first-seen order and uses Contains to drop repeats.
        /// For example, [[A, B], [B, C]] becomes [A, B, C].
        /// </summary>
        public ICourseClass[] UniqueValues
        {
            get
            {
                List<ICourseClass> values = new List<ICourseClass>();

                foreach (ICourseClass[] arr in Values)
                {
                    foreach (ICourseClass value in arr)
                    {
                        if (!values.Contains(value))
                        {
                            values.Add(value);
                        }
                    }
                }

                return values.ToArray();
            }
        }

        /// <summary>
        /// Hidden lists are skipped, so the result is true when no list is visible. Otherwise it is
        /// false as soon as one visible list has fewer ticked items than entries.
        /// </summary>
        public bool AllSelected
        {
            get
            {
                foreach (CheckBoxList<ICourseClass> courseClass in courseClasses)
                {
                    if (courseClass.Visible)
                    {
                        if (courseClass.Value.Length != courseClass.Count)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Enables or disables the course-based box and every panel's list together.
        /// </summary>
        public override bool Enabled
        {
            set
            {
                base.Enabled = value;
                foreach (CheckBoxList<ICourseClass> courseClass in courseClasses)
                {
                    courseClass.Enabled = value;
                }
            }
        }
    }

    /// <summary>
    /// Multi-panel course/class selection for results, with the event-wide results options
    /// configured and shown alongside the panels.
    /// </summary>
    public class CourseClassResultsMultiSelectControl : CourseClassMultiSelectControl
    {
        private ResultsMultiSelectControl resultsMultiSelectControl;

        public CourseClassResultsMultiSelectControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper) : base(view, courseClassSelectionHelper, true)
        {
            resultsMultiSelectControl = new ResultsMultiSelectControl(view);
        }

        public ResultsMultiSelectControl Selections
        {
            get { return resultsMultiSelectControl; }
        }

        /// <summary>
        /// The base configure, which also refills the panels, runs first. The results options are
        /// loaded afterwards.
        /// </summary>
        protected override void DoConfigure()
        {
            base.DoConfigure();

            resultsMultiSelectControl.Configure();
        }

        protected override void SetVisible()
        {
            base.SetVisible();

            resultsMultiSelectControl.SetVisible(Visible);
        }
    }
}
