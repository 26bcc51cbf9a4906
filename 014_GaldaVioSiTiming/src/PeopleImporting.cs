/*
 * Builds the results filter inputs for one course or class: a category drop-down, an eligibility
 * drop-down and a handicap check box, grouped in ResultsSelectionSingleControl.
 * CourseClassResultsSelectionControl adds these to the inherited course/class selector, and each
 * time the course or class changes it refills the categories, resets the handicap option and
 * reapplies visibility. CourseBasedControl is an abstract base with a "courses only" check box.
 * Its Configure runs DoConfigure and then SetVisible, and ticking the box refreshes the
 * course/class list before the listener is called. Each group reports a user change through one
 * parameterless delegate, so the listener reads the current choices back from properties.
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
    /// The three inputs share one change callback. Both the required flag and visibility drop a
    /// drop-down whenever it has no entries.
    /// </summary>
    public class ResultsSelectionSingleControl
    {
        public delegate void ChangeSelectionDelegate();

        private ChangeSelectionDelegate changeSelectionDelegate;
        private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;

        private DropDownList<CategoryResultsCategories> categories;
        private DropDownList<EligibilityFieldResult> eligibility;
        private CheckBox handicapResults;
        /// <summary>
        /// True only while RefreshCategories replaces the list and restores the old value, so that
        /// ChangeCategories ignores the change events those steps may raise.
        /// </summary>
        private bool settingCategoryOnRefresh = false;
        /// <summary>
        /// Set by ConfigureHandicapResults. It controls whether the check box is shown and is ANDed
        /// into Handicap, so a tick left over from an earlier course or class is ignored when
        /// handicap results no longer apply.
        /// </summary>
        private bool gotHandicap;

        /// <summary>
        /// The caller's requirement. SetRequired ANDs it with each list's data length, so an empty
        /// drop-down is never required.
        /// </summary>
        private bool required = true;

        public ResultsSelectionSingleControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view)
        {
            this.view = view;

            categories = new DropDownList<CategoryResultsCategories>(view);
            categories.BlankMode = DropDownListBlankMode.AddBlankOption;
            categories.ChangeDelegate = ChangeCategories;

            eligibility = new DropDownList<EligibilityFieldResult>(view);
            eligibility.BlankMode = DropDownListBlankMode.AddBlankOption;
            eligibility.Label = "Eligibility";
            eligibility.ChangeDelegate = ChangeEligibility;

            handicapResults = new CheckBox(view);
            handicapResults.ChangeDelegate = ChangeHandicap;
        }

        public ChangeSelectionDelegate ChangeSelection
        {
            set { changeSelectionDelegate = value; }
        }

        /// <summary>
        /// Keeps the previous category label when the combined event has no category type.
        /// SetRequired runs last because its result depends on the eligibility data that was just
        /// loaded.
        /// </summary>
        public void ConfigureIndividual()
        {
            Event _event = view.DataTableCacheGet.Event;
            if (_event.CombinedEvent.CategoryType != null)
            {
                categories.Label = _event.CombinedEvent.CategoryType.Label;
            }

            eligibility.Data = CourseClassSelectionControlHelper.EligibilityData(_event.CombinedEvent);

            SetRequired();
        }

        /// <summary>
        /// Relays get no eligibility options and no handicap option. Emptying the eligibility data
        /// makes SetRequired and SetVisible treat that drop-down as not required and hidden.
        /// </summary>
        public void ConfigureRelay()
        {
            Event _event = view.DataTableCacheGet.Event;
            if (_event.RelayCategoryType != null)
            {
                categories.Label = _event.RelayCategoryType.Label;
            }

            eligibility.SetDataDirect(new EligibilityFieldResult[] { });

            ConfigureHandicapResults(null);

            SetRequired();
        }

        /// <summary>
        /// Adds an "&lt;All&gt;" entry with a null value ahead of the categories, but only if at
        /// least one category exists. An empty array therefore leaves the drop-down empty, not
        /// required and hidden. For example, with "M21" selected and a new array [M21, W21], the
        /// data becomes [&lt;All&gt;, M21, W21] and M21 is selected again. With [W21] only, the old
        /// selection is not restored.
        /// </summary>
        public void RefreshCategories(CategoryResultsCategories[] categoriesArr)
        {
            settingCategoryOnRefresh = true;

            CategoryResultsCategories currentCategory = categories.Value;
            bool haveAllCategory = false;
            bool retainCategory = false;

            List<DropDownList<CategoryResultsCategories>.DropDownListData> data = new List<DropDownList<CategoryResultsCategories>.DropDownListData>();

            foreach (CategoryResultsCategories category in categoriesArr)
            {
                if (!haveAllCategory)
                {
                    data.Add(new DropDownList<CategoryResultsCategories>.DropDownListData("<All>", null));
                    haveAllCategory = true;
                }

                data.Add(new DropDownList<CategoryResultsCategories>.DropDownListData(category));

                if (currentCategory != null)
                {
                    // The current value is compared with the == operator, and the selection is
                    // restored only when a match is found.
                    if (category == currentCategory)
                    {
                        retainCategory = true;
                    }
                }
            }

            categories.Data = data.ToArray();

            if (retainCategory)
            {
                categories.Value = currentCategory;
            }

            settingCategoryOnRefresh = false;

            SetRequired();
        }

        /// <summary>
        /// A null or empty label turns handicap off. The check box text changes only when a label
        /// is given; for example, "Age" becomes "Age Results".
        /// </summary>
        public void ConfigureHandicapResults(string label)
        {
            gotHandicap = !String.IsNullOrEmpty(label);

            if (gotHandicap)
            {
                handicapResults.Text = label + " Results";
            }
        }

        /// <summary>
        /// Only category changes are suppressed during a refresh. Eligibility and handicap changes
        /// are always forwarded.
        /// </summary>
        void ChangeCategories()
        {
            if (!settingCategoryOnRefresh)
            {
                if (changeSelectionDelegate != null)
                {
                    changeSelectionDelegate();
                }
            }
        }

        void ChangeEligibility()
        {
            if (changeSelectionDelegate != null)
            {
                changeSelectionDelegate();
            }
        }

        void ChangeHandicap()
        {
            if (changeSelectionDelegate != null)
            {
                changeSelectionDelegate();
            }
        }

        public CategoryResultsCategories Categories
        {
            get { return categories.Value; }
        }

        public EligibilityFieldResult Eligibility
        {
            get { return eligibility.Value; }
        }

        public bool Handicap
        {
            get { return gotHandicap && handicapResults.Value; }
        }
        
        public bool Required
        {
            set
            {
                required = value;

                SetRequired();
            }
        }

        /// <summary>
        /// Called again after anything that can change the data length: configuring, refreshing
        /// categories or setting Required.
        /// </summary>
        void SetRequired()
        {
            categories.Required = required && (categories.Data.Length > 0);
            eligibility.Required = required && (eligibility.Data.Length > 0);
        }

        /// <summary>
        /// The two drop-downs are shown only when they have entries. The check box is shown only
        /// when handicap results apply.
        /// </summary>
        public void SetVisible(bool visible)
        {
            categories.Visible = visible && (categories.Data.Length > 0);
            eligibility.Visible = visible && (eligibility.Data.Length > 0);
            handicapResults.Visible = visible && gotHandicap;
        }

        /// <summary>
        /// Only inputs that are currently visible are cleared, so values in hidden inputs are kept.
        /// </summary>
        public void ClearUserChoices()
        {
            if (handicapResults.Visible)
            {
                handicapResults.Clear();
            }

            if (eligibility.Visible)
            {
                eligibility.Clear();
            }

            if (categories.Visible)
            {
                categories.Clear();
            }
        }
    }

    /// <summary>
    /// Adds the single-selection results inputs to the inherited course/class selector and keeps
    /// their configuration, required state, visibility and clearing in step with it.
    /// </summary>
    public class CourseClassResultsSelectionControl : CourseClassSelectionControl
    {
        private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;

        private ResultsSelectionSingleControl resultsSelectionSingleControl;

        /// <summary>
        /// When true and no course or class is selected, the categories are taken from the whole
        /// event instead of being left empty.
        /// </summary>
        private bool crossCourseCatgeories;

        public CourseClassResultsSelectionControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper, bool crossCourseCatgeories = false) : base(view, courseClassSelectionHelper)
        {
            this.view = view;
            resultsSelectionSingleControl = new ResultsSelectionSingleControl(view);
            this.crossCourseCatgeories = crossCourseCatgeories;
        }

        public ResultsSelectionSingleControl Selections
        {
            get { return resultsSelectionSingleControl; }
        }

        /// <summary>
        /// The base configuration runs first, then the category label and eligibility options are
        /// loaded for an individual event.
        /// </summary>
        protected override void DoConfigure()
        {
            base.DoConfigure();

            resultsSelectionSingleControl.ConfigureIndividual();
        }

        protected override void RefreshCourseClassDependentItems()
        {
            base.RefreshCourseClassDependentItems();

            RefreshCategoriesAndHandicapResults();
        }

        /// <summary>
        /// Categories are offered only when the combined event has a category results type. A
        /// selected course or class supplies its own categories; with none selected, the whole
        /// event supplies them only if crossCourseCatgeories is set, and otherwise the list is
        /// empty. Handicap is offered only for a selected course or class whose handicap result
        /// type is Standard. Visibility is reapplied last because both the category data and the
        /// handicap flag may have changed.
        /// </summary>
        void RefreshCategoriesAndHandicapResults()
        {
            CategoryResultsCategories[] categories = new CategoryResultsCategories[] { };
            if (view.DataTableCacheGet.Event.CombinedEvent.CategoryResultsType != null)
            {
                if (CourseClass != null)
                {
                    categories = CategoryResultsCategories.GetCategories(CourseClass);
                }
                else if (crossCourseCatgeories)
                {
                    categories = CategoryResultsCategories.GetCategories(view.DataTableCacheGet.Event);
                }
            }

            resultsSelectionSingleControl.RefreshCategories(categories);

            if (CourseClass != null)
            {
                if (HandicapTypeHelper.HandicapResultsApply(CourseClass) == HandicapTypeHelper.HandicapResultType.Standard)
                {
                    resultsSelectionSingleControl.ConfigureHandicapResults(HandicapTypeHelper.HandicapName(CourseClass));
                }
                else
                {
                    resultsSelectionSingleControl.ConfigureHandicapResults(null);
                }
            }
            else
            {
                resultsSelectionSingleControl.ConfigureHandicapResults(null);
            }

            resultsSelectionSingleControl.SetVisible(Visible);
        }

        public override bool Required
        {
            set
            {
                base.Required = value;

                resultsSelectionSingleControl.Required = value;
            }
        }

        protected override void SetVisible()
        {
            base.SetVisible();

            resultsSelectionSingleControl.SetVisible(Visible);
        }

        /// <summary>
        /// The inner inputs are cleared before the base clears its own choices.
        /// </summary>
        public override void ClearUserChoices()
        {
            resultsSelectionSingleControl.ClearUserChoices();

            base.ClearUserChoices();
        }
    }

    /// <summary>
    /// Owns the "courses only" check box and the change callbacks shared by the course/class
    /// selectors. Subclasses supply ShowCourseBased and the list refresh.
    /// </summary>
    public abstract class CourseBasedControl : IControl
    {
        public delegate void ChangeCourseBasedDelegate();
        public delegate void ChangeCourseClassesDelegate();

        private ChangeCourseBasedDelegate changeCourseBasedDelegate;
        private ChangeCourseClassesDelegate changeCourseClassesDelegate;

        private CheckBox courseBased;

        private bool visible = true;

        public CourseBasedControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, bool isResults)
        {
            courseBased = new CheckBox(view);
            if (isResults)
            {
                courseBased.Text = "Only show course results?";
            }
            else
            {
                courseBased.Text = "Only show courses?";
            }
            courseBased.ChangeDelegate = InternalChangeCourseBased;
        }

        public ChangeCourseBasedDelegate ChangeCourseBased
        {
            set { changeCourseBasedDelegate = value; }
        }

        public ChangeCourseClassesDelegate ChangeCourseClasses
        {
            // The getter is protected so that subclasses can call the course/class change
            // listener.
            protected get { return changeCourseClassesDelegate; }
            set { changeCourseClassesDelegate = value; }
        }

        /// <summary>
        /// SetVisible runs after DoConfigure because visibility reads ShowCourseBased, which in
        /// subclasses depends on data that configuration loads.
        /// </summary>
        public void Configure()
        {
            DoConfigure();

            SetVisible();
        }

        /// <summary>
        /// Every configure unticks the box, so selectors start on the class list when the box is
        /// shown.
        /// </summary>
        protected virtual void DoConfigure()
        {
            courseBased.Value = false;
        }

        /// <summary>
        /// The list is rebuilt before the listener is called, so the listener sees the new courses
        /// or classes.
        /// </summary>
        protected virtual void InternalChangeCourseBased()
        {
            RefreshCourseClassList();

            if (changeCourseBasedDelegate != null)
            {
                changeCourseBasedDelegate();
            }
        }

        protected abstract bool ShowCourseBased { get; }

        /// <summary>
        /// When the check box is not offered, CourseBased is always true. For example, an event
        /// where ShowCourseBased is false always gets course-based lists.
        /// </summary>
        public bool CourseBased
        {
            get { return (!ShowCourseBased || courseBased.Value); }
        }

        public abstract void RefreshCourseClassList();

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;

                SetVisible();
            }
        }

        /// <summary>
        /// The box is shown only when the control is visible and the subclass reports a
        /// course/class distinction.
        /// </summary>
        protected virtual void SetVisible()
        {
            courseBased.Visible = visible && ShowCourseBased;
        }

        public virtual bool Enabled
        {
            set
            {
                courseBased.Enabled = value;
            }
        }
    }
}
