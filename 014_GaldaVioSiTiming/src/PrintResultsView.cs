/*
 * Builds the option screens for printing results: a chain of abstract views creates controls in
 * DelayedBuild, fills them from the cached event in OpenViewShowData, and turns their state into a
 * print job in Print. Each override calls its base at a chosen point, because later steps read
 * controls or data that earlier steps set up. Category and handicap options depend on the
 * course/class selection, so the selection control's change delegates re-run the Configure methods
 * and keep visibility in step. Three concrete views exist: whole event results, single stage
 * results and single activity results.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Adds the results status label, the top N control and the new-page-per-course option that
    /// every results view shares.
    /// </summary>
    public abstract class PrintResultsViewBase : PrintParticipantViewBase
    {
        /// <summary>
        /// Filled by Application.ShowResultsStatusMessage each time the view opens.
        /// </summary>
        DataLabel resultsStatus;
        TopNControl topN;

        /// <summary>
        /// Protected so subclasses can read it directly in Print.
        /// </summary>
        protected CheckBox newPagePerCourse;

        public PrintResultsViewBase(SiTiming application, View parentView, String jobName)
            : base(application, parentView, jobName)
        {
        }

        /// <summary>
        /// Base controls are built first, so this level's controls come after them and subclasses
        /// can add more after these.
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            resultsStatus = new DataLabel(this);
            resultsStatus.SetFont(Label.FontType.Title);
            topN = new TopNControl(this);
            newPagePerCourse = new CheckBox(this);
            newPagePerCourse.Text = "New page per course/class?";
        }

        /// <summary>
        /// Status text and top N visibility are refreshed from the current cached event on every
        /// open.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Application.ShowResultsStatusMessage(DataTableCacheGet.Event, resultsStatus, false);
            topN.Visible = TopNVisible();
        }

        /// <summary>
        /// Top N is offered only when the combined event has no non-competitive sort order.
        /// </summary>
        bool TopNVisible()
        {
            return DataTableCacheGet.Event.CombinedEvent.NonCompetitiveEventSortOrder == null;
        }

        /// <summary>
        /// Yields null while the control is hidden, so a number left in the hidden control is not
        /// handed to the print job.
        /// </summary>
        protected int? TopN
        {
            get
            {
                if (TopNVisible())
                {
                    return topN.Value;
                }
                else
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Adds the option to print competitor names, shown only when the event's name style shows
    /// names.
    /// </summary>
    public abstract class PrintIndividualResultsViewBase : PrintResultsViewBase
    {
        protected CheckBox includeCompetitorNames;

        public PrintIndividualResultsViewBase(SiTiming application, View parentView, String jobName)
            : base(application, parentView, jobName)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            includeCompetitorNames = new CheckBox(this);
            includeCompetitorNames.Text = "Print Competitor Names?";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // The checkbox keeps its value while hidden; Print combines ShowIncludeCompetitorNames
            // with it, so a ticked but hidden box has no effect.
            includeCompetitorNames.Visible = ShowIncludeCompetitorNames;
        }

        protected virtual bool ShowIncludeCompetitorNames
        {
            get
            {
                return DataTableCacheGet.Event.CombinedEvent.NameStyleShowCompetitorNameAnyNumberCompetitors();
            }
        }
    }

    /// <summary>
    /// Adds inline and full category and handicap options, whose visibility comes from abstract
    /// queries that subclasses answer from their course/class selection.
    /// </summary>
    public abstract class PrintIndividualResultsExtendedViewBase : PrintIndividualResultsViewBase
    {
        CheckBox inlineCategoryResults;
        CheckBoxList<CategoryResultsCategories> categoryResultsCategories;

        CheckBox inlineHandicapResults;

        /// <summary>
        /// True for whole event results and false for the single results views, which turns the
        /// inline options off for them.
        /// </summary>
        protected abstract bool CanDoInlineResults { get; }
        protected abstract bool SingleCourseClassSelected { get; }
        protected abstract bool CategoryResultsFullSelected { get; }
        protected abstract CategoryResultsCategories[] GetSingleCourseCategoryResultsCategories();
        protected abstract bool HandicapResultsFullSelected { get; }
        protected abstract bool HandicapResultsApply { get; }

        public PrintIndividualResultsExtendedViewBase(SiTiming application, View parentView, String jobName)
            : base(application, parentView, jobName)
        {
        }

        /// <summary>
        /// DelayedBuild here does not call this; each concrete subclass calls it from its own
        /// DelayedBuild. It must have run before OpenViewShowData, which uses these controls.
        /// </summary>
        protected virtual void AddExtendedControls()
        {
            inlineCategoryResults = new CheckBox(this);
            categoryResultsCategories = new CheckBoxList<CategoryResultsCategories>(this, CheckBoxListStyle.Vertical);

            inlineHandicapResults = new CheckBox(this);
            inlineHandicapResults.Text = "Print Handicap Position alongside Handicap?";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            CombinedEvent combinedEvent = DataTableCacheGet.Event.CombinedEvent;

            // The labels are only set when the event has a category type; without one, neither
            // category control is shown.
            if (combinedEvent.CategoryType != null)
            {
                inlineCategoryResults.Text = "Print " + combinedEvent.CategoryType.Label + " Position alongside the " + combinedEvent.CategoryType.Label + "?";
                categoryResultsCategories.Label = combinedEvent.CategoryType.Label + " Results";
            }

            // Inline choices are reset to false on every open, so a choice from an earlier visit
            // is not carried over.
            inlineCategoryResults.Value = false;
            ConfigureCategoryResults();

            inlineHandicapResults.Value = false;
            ConfigureHandicapResults();
        }

        /// <summary>
        /// The category list is filled only when full category results are chosen for exactly one
        /// course/class; otherwise it is emptied. SetAllValues(true) ticks every listed category,
        /// so each reconfigure resets the user's ticks.
        /// </summary>
        protected void ConfigureCategoryResults()
        {
            Event evt = DataTableCacheGet.Event;

            inlineCategoryResults.Visible = InlineCategoryResultsVisible();
            categoryResultsCategories.Visible = evt.CombinedEvent.CategoryType != null && evt.CombinedEvent.CategoryResultsType != null && CategoryResultsFullSelected && SingleCourseClassSelected;
            if (categoryResultsCategories.Visible)
            {
                categoryResultsCategories.SetDataDirect(GetSingleCourseCategoryResultsCategories());
            }
            else
            {
                categoryResultsCategories.SetDataDirect(new CategoryResultsCategories[] { });
            }
            categoryResultsCategories.SetAllValues(true);
        }

        /// <summary>
        /// Inline category positions need inline support, full category results not chosen, a
        /// category type, and a category results type of Strict.
        /// </summary>
        bool InlineCategoryResultsVisible()
        {
            Event evt = DataTableCacheGet.Event;
            return (CanDoInlineResults && !CategoryResultsFullSelected && evt.CombinedEvent.CategoryType != null && evt.CombinedEvent.CategoryResultsType != null && evt.CombinedEvent.CategoryResultsType.Value == GaldaVio.SiTimingBase.CategoryResultsType.Strict) ? true : false;
        }

        /// <summary>
        /// Full results win over inline. Full with one course/class passes the ticked categories;
        /// full with several uses Full for all of them. For example, with two classes selected and
        /// category results on, the result is Full and the category list is ignored. Inline applies
        /// only when its checkbox is both visible and ticked; otherwise None.
        /// </summary>
        protected PrintIndividualResultsBase.CategoryResultsFormat CategoryResultsFormat
        {
            get
            {
                if (CategoryResultsFullSelected)
                {
                    if (SingleCourseClassSelected)
                    {
                        return new PrintIndividualResultsBase.CategoryResultsFormat(categoryResultsCategories.Value);
                    }
                    else
                    {
                        return new PrintIndividualResultsBase.CategoryResultsFormat(PrintIndividualResultsBase.CategoryResultsFormat.Full);
                    }
                }
                else if (InlineCategoryResultsVisible() && inlineCategoryResults.Value)
                {
                    return new PrintIndividualResultsBase.CategoryResultsFormat(PrintIndividualResultsBase.CategoryResultsFormat.Inline);
                }
                else
                {
                    return new PrintIndividualResultsBase.CategoryResultsFormat(PrintIndividualResultsBase.CategoryResultsFormat.None);
                }
            }
        }

        protected void ConfigureHandicapResults()
        {
            inlineHandicapResults.Visible = InlineHandicapResultsVisible();
        }

        /// <summary>
        /// Inline handicap positions need inline support, full handicap results not chosen, and at
        /// least one selected course/class with standard handicap results.
        /// </summary>
        bool InlineHandicapResultsVisible()
        {
            return (CanDoInlineResults && !HandicapResultsFullSelected && HandicapResultsApply);
        }

        /// <summary>
        /// Same priority as CategoryResultsFormat: full, then a visible and ticked inline option,
        /// then none. There is no per-category list here.
        /// </summary>
        protected PrintIndividualResultsBase.ExtraResultsFormat HandicapResultsFormat
        {
            get
            {
                if (HandicapResultsFullSelected)
                {
                    return new PrintIndividualResultsBase.ExtraResultsFormat(PrintIndividualResultsBase.ExtraResultsFormat.Full);
                }
                else if (InlineHandicapResultsVisible() && inlineHandicapResults.Value)
                {
                    return new PrintIndividualResultsBase.ExtraResultsFormat(PrintIndividualResultsBase.ExtraResultsFormat.Inline);
                }
                else
                {
                    return new PrintIndividualResultsBase.ExtraResultsFormat(PrintIndividualResultsBase.ExtraResultsFormat.None);
                }
            }
        }
    }

    /// <summary>
    /// Supplies the course/class multi-select control and answers the abstract queries from its
    /// selected values and its Selections flags.
    /// </summary>
    public abstract class PrintEventResultsViewBase : PrintIndividualResultsExtendedViewBase
    {
        /// <summary>
        /// Holds the course list; CourseClassApplies is its filter for which courses/classes are
        /// listed.
        /// </summary>
        protected CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        protected CourseClassResultsMultiSelectControl courseClasses;

        protected abstract bool CourseClassApplies(ICourseClass courseClass);

        public PrintEventResultsViewBase(SiTiming application, View parentView, String jobName)
            : base(application, parentView, jobName)
        {
        }

        /// <summary>
        /// The helper is created here, but the control that uses it is only created in
        /// AddExtendedControls, so this build must run before that call.
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            courseClassSelectionHelper.AppliesDelegate = CourseClassApplies;
        }

        /// <summary>
        /// Both course/class and course-based changes go to ChangeCourseClasses. The delegates are
        /// virtual methods, so subclass overrides also react to selection changes.
        /// </summary>
        protected override void AddExtendedControls()
        {
            courseClasses = new CourseClassResultsMultiSelectControl(this, courseClassSelectionHelper);
            courseClasses.ChangeCourseClasses = ChangeCourseClasses;
            courseClasses.ChangeCourseBased = ChangeCourseClasses;
            courseClasses.Selections.ChangeCategoryResults = ChangeCategoryResults;
            courseClasses.Selections.ChangeHandicapResults = ChangeHandicapResults;
            courseClasses.Selections.ChangeEligibility = ChangeEligibility;

            base.AddExtendedControls();
        }

        /// <summary>
        /// Courses are loaded and the selection control configured before base runs, because base
        /// calls ConfigureCategoryResults, which reads courseClasses.Value.
        /// </summary>
        protected override void OpenViewShowData()
        {
            courseClassSelectionHelper.GetCourses();
            courseClasses.Configure();

            base.OpenViewShowData();
        }

        protected override bool SingleCourseClassSelected
        {
            get
            {
                return courseClasses.Value.Length == 1;
            }
        }

        protected override bool CategoryResultsFullSelected
        {
            get
            {
                return courseClasses.Selections.CategoryResults;
            }
        }
        /// <summary>
        /// Any selection other than exactly one course/class gives an empty category list.
        /// </summary>
        protected override CategoryResultsCategories[] GetSingleCourseCategoryResultsCategories()
        {
            if (courseClasses.Value.Length != 1)
            {
                return new CategoryResultsCategories[] { };
            }
            return CategoryResultsCategories.GetCategories(courseClasses.Value[0]);
        }

        protected override bool HandicapResultsFullSelected
        {
            get
            {
                return courseClasses.Selections.HandicapResults;
            }
        }
        /// <summary>
        /// True as soon as any selected course/class reports Standard handicap results; an empty
        /// selection gives false.
        /// </summary>
        protected override bool HandicapResultsApply
        {
            get
            {
                foreach (ICourseClass courseClass in courseClasses.Value)
                {
                    HandicapTypeHelper.HandicapResultType hrt = HandicapTypeHelper.HandicapResultsApply(courseClass);
                    if (hrt == HandicapTypeHelper.HandicapResultType.Standard)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        protected virtual void ChangeCourseClasses()
        {
            ConfigureCategoryResults();
            ConfigureHandicapResults();
        }

        protected virtual void ChangeCategoryResults()
        {
            ConfigureCategoryResults();
        }

        protected virtual void ChangeHandicapResults()
        {
            ConfigureHandicapResults();
        }

        /// <summary>
        /// Empty hook; PrintEventResultsView overrides it to re-check badge and colour calculation.
        /// </summary>
        protected virtual void ChangeEligibility()
        {
        }
    }

    /// <summary>
    /// Whole event results, adding a percentage scale, interim results, badge and colour
    /// calculation and extra columns. The percentage scale and landscape setting are loaded from
    /// and saved back to the event config.
    /// </summary>
    public class PrintEventResultsView : PrintEventResultsViewBase
    {
        TextBoxInteger percentageFontSize;

        InterimResultsControl interimResults;

        BadgeAndColourCalcControl badgeAndColourCalcControl;

        CheckBoxList<PrintEventResults.ExtraColumns> extraColumns;

        public PrintEventResultsView(SiTiming application, View parentView)
            : base(application, parentView, "Results")
        {
        }

        /// <summary>
        /// The interim results control needs courseClassSelectionHelper, created in
        /// base.DelayedBuild. AddExtendedControls then creates the course/class and
        /// category/handicap controls before the badge and column controls.
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            percentageFontSize = new TextBoxInteger(this);
            percentageFontSize.Label = "Results Percentage Scale (Event)";

            interimResults = new InterimResultsControl(this, courseClassSelectionHelper, true);
            interimResults.ChangeResultsAtDelegate = ChangeResultsAt;

            AddExtendedControls();

            badgeAndColourCalcControl = new BadgeAndColourCalcControl(this);

            this.extraColumns = new CheckBoxList<PrintEventResults.ExtraColumns>(this, CheckBoxListStyle.Vertical);
            this.extraColumns.Label = "Include";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event evt = DataTableCacheGet.Event;

            Landscape = evt.Config.PrintEventResultsLandscape;
            percentageFontSize.Value = evt.Config.PrintEventResultsPercentageFontSize;

            // The selection control was configured in the base call, so these controls see the
            // current course/class list.
            interimResults.Configure(true);
            badgeAndColourCalcControl.Configure(courseClassSelectionHelper);

            ConfigureBadgeAndColourCalc();
            ConfigureExtraColumns();
        }

        protected override bool CanDoInlineResults
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A new results-at time can change which courses/classes are listed, so the list is
        /// refreshed before the dependent options are reconfigured.
        /// </summary>
        void ChangeResultsAt()
        {
            courseClasses.RefreshCourseClassList();
            ChangeCourseClasses();
        }

        /// <summary>
        /// Every course/class is listed in this view.
        /// </summary>
        protected override bool CourseClassApplies(ICourseClass courseClass)
        {
            return true;
        }

        /// <summary>
        /// A selection change affects both badge/colour availability and which extra columns are
        /// offered.
        /// </summary>
        protected override void ChangeCourseClasses()
        {
            base.ChangeCourseClasses();
            ConfigureBadgeAndColourCalc();
            ConfigureExtraColumns();
        }

        protected override void ChangeCategoryResults()
        {
            base.ChangeCategoryResults();
            ConfigureBadgeAndColourCalc();
        }

        protected override void ChangeHandicapResults()
        {
            base.ChangeHandicapResults();
            ConfigureBadgeAndColourCalc();
        }

        protected override void ChangeEligibility()
        {
            base.ChangeEligibility();
            ConfigureBadgeAndColourCalc();
        }

        /// <summary>
        /// Badge and colour calculation is active only with no interim results, no full category or
        /// handicap results and no eligibility filter. Ticking full handicap results, for example,
        /// turns it off.
        /// </summary>
        void ConfigureBadgeAndColourCalc()
        {
            badgeAndColourCalcControl.Active = interimResults.Value == null && !courseClasses.Selections.CategoryResults && !courseClasses.Selections.HandicapResults && courseClasses.Selections.Eligibility == null;
        }

        /// <summary>
        /// Offers only the extra columns that apply to the current event and selection. A
        /// previously ticked column stays ticked only if it is still offered. For example, if
        /// Control Times was ticked and the selection changes to courses that all use stages, it is
        /// no longer offered and drops out of the flags. Enum values without a case here are never
        /// offered.
        /// </summary>
        void ConfigureExtraColumns()
        {
            Event evt = DataTableCacheGet.Event;
            PrintEventResults.ExtraColumns oldFlags = extraColumns.ValueFlags;
            PrintEventResults.ExtraColumns newFlags = new PrintEventResults.ExtraColumns();

            List<PrintEventResults.ExtraColumns> optionsList = new List<PrintEventResults.ExtraColumns>();

            foreach (PrintEventResults.ExtraColumns exCol in Enum.GetValues(typeof(PrintEventResults.ExtraColumns)))
            {
                Boolean doOption = false;
                switch (exCol)
                {
                    case PrintEventResults.ExtraColumns.NextEventStartTime:
                        // The next event's start time is offered only if the combined event has a
                        // next event that uses a start list.
                        Event nextEvent = evt.CombinedEvent.NextEvent(evt);
                        if (nextEvent != null && nextEvent.StartListApplies) doOption = true;
                        break;
                    case PrintEventResults.ExtraColumns.ControlTimes:
                        foreach (ICourseClass courseClass in courseClasses.Value)
                        {
                            // Control times need a selected course that does not use stages and
                            // has at least one splits reporting control.
                            if (!courseClass.CourseDetails.UseStages && courseClass.CourseDetails.SplitsReportingCourse(null, false).Length > 0)
                            {
                                doOption = true;
                                break;
                            }
                        }
                        break;
                    case PrintEventResults.ExtraColumns.Activities:
                        foreach (ICourseClass courseClass in courseClasses.Value)
                        {
                            if (courseClass.CourseDetails.Activities(null).Length > 0)
                            {
                                doOption = true;
                                break;
                            }
                        }
                        break;
                    case PrintEventResults.ExtraColumns.StageTimes:
                        foreach (ICourseClass courseClass in courseClasses.Value)
                        {
                            if (courseClass.CourseDetails.UseStages)
                            {
                                doOption = true;
                                break;
                            }
                        }
                        break;
                    case PrintEventResults.ExtraColumns.ComplexScoringColumns:
                        foreach (ICourseClass courseClass in courseClasses.Value)
                        {
                            if (courseClass.CourseDetails.ComplexScoring)
                            {
                                doOption = true;
                                break;
                            }
                        }
                        break;
                }

                if (doOption)
                {
                    optionsList.Add(exCol);
                    // A column keeps its tick only if it was ticked before and is still offered.
                    if ((oldFlags & exCol) > 0) newFlags |= exCol;
                }
            }

            this.extraColumns.SetDataDirect(optionsList.ToArray());
            this.extraColumns.ValueFlags = newFlags;
        }

        /// <summary>
        /// Reading this property saves the percentage scale and landscape choice to the event
        /// config in a transaction, then returns the scale.
        /// </summary>
        protected override int PercentageFontSizeAdditional
        {
            get
            {
                RunTransactionShowError((DataTransaction transaction) => {
                    Event evt = DataTableCacheGet.Event;
                    evt.Config.PrintEventResultsPercentageFontSize = percentageFontSize.Value.Value;
                    evt.Config.PrintEventResultsLandscape = Landscape;
                    evt.Save(transaction, false, false);
                }, null);
                
                return percentageFontSize.Value.Value;
            }
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // Competitor names are passed only when the option is shown and ticked; a hidden tick
            // does not count.
            return new PrintEventResults(Application, printJobParameters, DataTableCacheGet.Event, PrintFlags, ShowIncludeCompetitorNames && includeCompetitorNames.Value, newPagePerCourse.Value, TopN, CategoryResultsFormat, HandicapResultsFormat, courseClasses.Selections.Eligibility, courseClasses.Value, interimResults.Value, badgeAndColourCalcControl.BadgeCalc, badgeAndColourCalcControl.ColourCalc, extraColumns.ValueFlags);
        }
    }

    /// <summary>
    /// Prints results for one named item, picked from a drop-down, and lists only the
    /// courses/classes whose course has that item. Merging across courses is offered only when the
    /// selected classes span more than one course.
    /// </summary>
    public abstract class PrintSingleResultsViewBase : PrintEventResultsViewBase
    {
        String resultsName;

        protected DropDownList<String> resultThing;

        protected CheckBox crossCourses;

        /// <summary>
        /// The job name becomes "Single &lt;name&gt; Results", and the name also labels the
        /// drop-down.
        /// </summary>
        public PrintSingleResultsViewBase(SiTiming application, View parentView, String resultsName)
            : base(application, parentView, "Single " + resultsName + " Results")
        {
            this.resultsName = resultsName;
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            // Must exist before AddExtendedControls, because the course/class list filters through
            // CourseClassApplies, which reads this control.
            resultThing = new DropDownList<String>(this);
            resultThing.Label = resultsName;
            resultThing.ChangeDelegate = ChangeResultThing;

            AddExtendedControls();

            crossCourses = new CheckBox(this);
            crossCourses.Text = "Merge all selected results together across Courses?";
        }

        protected override void OpenViewShowData()
        {
            // Base loads the courses first; RefreshResultsThings reads
            // courseClassSelectionHelper.AllCourses.
            base.OpenViewShowData();

            RefreshResultsThings();
            ConfigureCrossCourses();
        }

        protected override bool CanDoInlineResults
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A new item changes which courses/classes apply, so the list is refreshed before the
        /// dependent options are reconfigured.
        /// </summary>
        void ChangeResultThing()
        {
            courseClasses.RefreshCourseClassList();
            ChangeCourseClasses();
        }

        protected override void ChangeCourseClasses()
        {
            base.ChangeCourseClasses();
            ConfigureCrossCourses();
        }

        /// <summary>
        /// With no item chosen (null or empty), no course/class is listed.
        /// </summary>
        protected override bool CourseClassApplies(ICourseClass courseClass)
        {
            if (String.IsNullOrEmpty(resultThing.Value)) return false;
            List<String> resThings = new List<string>(GetResultsThings(courseClass.CourseDetails));
            return resThings.Contains(resultThing.Value);
        }

        /// <summary>
        /// Collects the item names of all courses without duplicates, in first-seen order, then
        /// lets the subclass sort them. For example, courses with [A, B] and [B, C] give [A, B, C]
        /// before sorting.
        /// </summary>
        void RefreshResultsThings()
        {
            List<String> resThings = new List<string>();
            foreach (Course course in courseClassSelectionHelper.AllCourses)
            {
                foreach (String thing in GetResultsThings(course))
                {
                    if (!resThings.Contains(thing)) resThings.Add(thing);
                }
            }
            String[] resThingList = resThings.ToArray();
            SortResultsThings(resThingList);
            resultThing.SetDataDirect(resThingList);
        }
        protected abstract String[] GetResultsThings(Course course);
        protected abstract void SortResultsThings(String[] resultsThings);

        void ConfigureCrossCourses()
        {
            crossCourses.Visible = CrossCoursesVisible();
        }

        /// <summary>
        /// Counts distinct courses among the selected classes; two classes on the same course count
        /// once and keep the option hidden.
        /// </summary>
        protected Boolean CrossCoursesVisible()
        {
            List<Course> courses = new List<Course>();
            foreach (ICourseClass courseClass in courseClasses.Value)
            {
                if (!courses.Contains(courseClass.CourseDetails)) courses.Add(courseClass.CourseDetails);
            }

            return courses.Count > 1;
        }
    }

    /// <summary>
    /// Single stage results, restricted through CourseAllowed to courses that use stages.
    /// </summary>
    public class PrintStageSingleResultsView : PrintSingleResultsViewBase, ICourseTypeRestrictedView
    {
        CheckBox wantTotal;

        public PrintStageSingleResultsView(SiTiming application, View parentView)
            : base(application, parentView, "Stage")
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            // Offered only when the chosen stage counts more than one run.
            wantTotal = new CheckBox(this);
            wantTotal.Text = "Use the \"Total\" of times for the stage? (Not the Best single run)";
        }

        public bool CourseAllowed(Course course)
        {
            return course.UseStages;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            ConfigureWantTotal();
        }

        protected override void ChangeCourseClasses()
        {
            base.ChangeCourseClasses();

            ConfigureWantTotal();
        }

        void ConfigureWantTotal()
        {
            wantTotal.Visible = ShouldOfferWantTotal;
        }

        /// <summary>
        /// True if any stage finish control for the chosen stage, in any variant of any selected
        /// course, counts more than one run.
        /// </summary>
        Boolean ShouldOfferWantTotal
        {
            get
            {
                foreach (ICourseClass courseClass in courseClasses.Value)
                {
                    foreach (CourseVariant courseVariant in  courseClass.CourseDetails.Variants)
                    {
                        foreach (CourseControl courseControl in courseVariant.Controls)
                        {
                            if (courseControl.IsStageFinish && courseControl.StageName == resultThing.Value)
                            {
                                if (courseControl.StageRunsToCount > 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }

        protected override String[] GetResultsThings(Course course)
        {
            return course.StageNames;
        }

        /// <summary>
        /// With a single course its stage order is kept; names are sorted alphabetically only when
        /// names from several courses are merged.
        /// </summary>
        protected override void SortResultsThings(String[] resultsThings)
        {
            if (courseClassSelectionHelper.AllCourses.Length > 1)
            {
                Array.Sort(resultsThings);
            }
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // Handicap results are passed as the full-results flag, not a format. Merging and
            // totals are passed only when their option is both offered and ticked.
            return new PrintStageSingleResults(Application, printJobParameters, DataTableCacheGet.Event, PrintFlags, ShowIncludeCompetitorNames && includeCompetitorNames.Value, newPagePerCourse.Value, TopN, CategoryResultsFormat, courseClasses.Selections.HandicapResults, courseClasses.Selections.Eligibility, resultThing.Value, courseClasses.Value, CrossCoursesVisible() && crossCourses.Value, ShouldOfferWantTotal && wantTotal.Value);
        }

        /// <summary>
        /// Explicit interface implementation that exposes the protected event cache through
        /// ICourseTypeRestrictedView.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return DataTableCacheGet; }
        }
    }

    /// <summary>
    /// Single activity results, available only when the event uses activity reporting.
    /// </summary>
    public class PrintActivitySingleResultsView : PrintSingleResultsViewBase
    {
        public PrintActivitySingleResultsView(SiTiming application, View parentView)
            : base(application, parentView, "Activity")
        {
        }

        protected override bool CanShowView()
        {
            // The base checks must still pass; the activity option can only turn the view off.
            Boolean canShow = base.CanShowView();
            if (!DataTableCacheGet.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
            {
                canShow = false;
            }
            return canShow;
        }

        protected override String[] GetResultsThings(Course course)
        {
            return course.Activities(null);
        }

        protected override void SortResultsThings(String[] resultsThings)
        {
            // Activity names are sorted alphabetically only when the event option asks for it;
            // otherwise the collected order is kept.
            if (DataTableCacheGet.Event.GetActivityOption(ActivityOptions.SortActivitiesAlphabetically))
            {
                Array.Sort(resultsThings);
            }
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // Merging across courses is passed only when it is offered and ticked; handicap
            // results are passed as the full-results flag.
            return new PrintActivitySingleResults(Application, printJobParameters, DataTableCacheGet.Event, PrintFlags, ShowIncludeCompetitorNames && includeCompetitorNames.Value, newPagePerCourse.Value, TopN, CategoryResultsFormat, courseClasses.Selections.HandicapResults, courseClasses.Selections.Eligibility, resultThing.Value, courseClasses.Value, CrossCoursesVisible() && crossCourses.Value);
        }
    }
}
