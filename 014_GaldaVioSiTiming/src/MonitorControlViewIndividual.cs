/*
 * Builds the selection panel and data query for a live monitor of individual results. The panel
 * has a course/class picker, a top-N limit, a "sort by results, show ticking" option and three
 * combined-event checkboxes. Each control change leads to ConfigureSelectors, which shows or hides
 * the other options from three derived flags; a change of courses also refreshes the radio-control
 * list first, because those flags read its length. RefreshData turns the current selections into
 * combined-event option flags and calls one of two CommentaryData queries: a multi-class one, or a
 * single-class one when sorting with ticking is on. ColumnApplies and ColumnValue then use the
 * same flags to pick the behind and combined columns and to format time-behinds as approximate or
 * actual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using static GaldaVio.SiTimingBase.CommentaryData;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Individual-results monitor whose optional columns and options depend on how many courses,
    /// classes and radio controls are selected, and on whether the event has combined results.
    /// </summary>
    public class MonitorControlViewIndividual : MonitorControlViewIndividualBase
    {
        #region Controls
        /// <summary>
        /// Its Value drives both the radio-control list and the data query, and its Selections
        /// carry the category, handicap and eligibility flags passed through to CommentaryData.
        /// </summary>
        private CourseClassResultsMultiSelectControl courseClasses;

        /// <summary>
        /// Holds an optional limit; any value at all turns off the sort-by-result option.
        /// </summary>
        private WinBase.TopNControl topN;

        /// <summary>
        /// Offered only while CanOfferSortByResult holds, and when checked it switches RefreshData
        /// to the single-class query.
        /// </summary>
        private WinBase.CheckBox sortByResultWithTicking;

        /// <summary>
        /// Turns on the CalcResults flag and the CombinedResult and CombinedBehind columns, but
        /// only while CanOfferCombinedResults holds.
        /// </summary>
        private WinBase.CheckBox combinedEventResults;
        /// <summary>
        /// Turns on the CalcPreviousResults flag and the previous combined columns, under the same
        /// condition.
        /// </summary>
        private WinBase.CheckBox combinedEventPreviousResults;
        /// <summary>
        /// Read only when data is refreshed or columns are formatted, since it has no change
        /// handler; it takes effect only while CanOfferSortByCombinedResults holds.
        /// </summary>
        private WinBase.CheckBox combinedEventSortByCombined;
        #endregion Controls

        /// <summary>
        /// True when at least one course in the event can compute time behinds; it gates the Behind
        /// column and both combined behind columns.
        /// </summary>
        private bool useTimeBehinds;

        /// <summary>
        /// Built for the current event in InitialiseSelectionControls and read by
        /// CanOfferCombinedResults.
        /// </summary>
        private CombinedEventHelper combinedEventHelper;

        public MonitorControlViewIndividual(SiTiming application, WinBase.View parentView, bool testing)
            : base(application, parentView, testing)
        {
        }

        protected override void CreateSelectionControls()
        {
            // Created first because the course/class control takes the helper in its constructor.
            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            #region courseClasses
            this.courseClasses = new CourseClassResultsMultiSelectControl(this, courseClassSelectionHelper);
            // Course or class changes refresh radio controls as well as visibility, while category
            // changes only reconfigure the selectors.
            this.courseClasses.ChangeCourseClasses = new CourseBasedControl.ChangeCourseClassesDelegate(ChangeCourseClasses);
            this.courseClasses.ChangeCourseBased = new CourseBasedControl.ChangeCourseBasedDelegate(ChangeCourseBased);
            this.courseClasses.Selections.ChangeCategoryResults = new ResultsMultiSelectControl.ChangeCategoryResultsDelegate(ChangeCategoryResults);
            #endregion courseClasses

            base.CreateSelectionControls();

            #region topN
            this.topN = new WinBase.TopNControl(this);
            this.topN.ChangeUseTopN = new WinBase.TopNControl.ChangeUseTopNDelegate(ChangeUseTopN);
            #endregion topN

            #region sortByResultWithTicking
            this.sortByResultWithTicking = new WinBase.CheckBox(this);
            this.sortByResultWithTicking.Text = "Sort by results, show ticking";
            this.sortByResultWithTicking.ChangeDelegate = new WinBase.CheckBox.CheckBoxChangeDelegate(ChangeSortByResult);
            #endregion sortByResultWithTicking

            // Combined results
            WinBase.LayoutPanel combinedEventPanel = new WinBase.LayoutPanel(this, true);
            combinedEventResults = new WinBase.CheckBox(combinedEventPanel);
            combinedEventResults.Text = "Calculate Combined Results?";
            combinedEventResults.ChangeDelegate = new WinBase.CheckBox.CheckBoxChangeDelegate(ChangeCombinedEventResults);

            combinedEventPreviousResults = new WinBase.CheckBox(combinedEventPanel);
            combinedEventPreviousResults.Text = "Calculate Previous Combined Results?";
            combinedEventPreviousResults.ChangeDelegate = new WinBase.CheckBox.CheckBoxChangeDelegate(ChangeCombinedEventPreviousResults);

            combinedEventSortByCombined = new WinBase.CheckBox(combinedEventPanel);
            combinedEventSortByCombined.Text = "Sort by Combined Result?";
        }

        protected override ControlMasterInterimResultVisit[] GetRadioControls(out bool selectionMade)
        {
            // A selection counts as made when at least one course or class is chosen; the radio
            // list can still be empty if none of them has interim radio visits.
            selectionMade = courseClasses.Value.Length > 0;

            List<ControlMasterInterimResultVisit> allRadioControls = new List<ControlMasterInterimResultVisit>();
            // Merges the interim-result visits of every selected course or class in first-seen
            // order and skips any visit already in the list, so two classes sharing a radio
            // control yield it once.
            foreach (ICourseClass courseClass in this.courseClasses.Value)
            {
                foreach (ControlMasterInterimResultVisit controlMasterInterimResultVisit in courseClass.CourseDetails.ControlMasterInterimResultVisits(false))
                {
                    if (!allRadioControls.Contains(controlMasterInterimResultVisit))
                    {
                        allRadioControls.Add(controlMasterInterimResultVisit);
                    }
                }
            }

            return allRadioControls.ToArray();
        }

        protected override void ChangeRadioControls()
        {
            // the "nothing selected" check is undone when opening, to avoid grab in this event as the radio controls may not have had all columns removed from them.
            if (!this.IsOpening)
            {
                ConfigureSelectors();
            }
        }

        /// <summary>
        /// Recent events apply unless sort-by-result with ticking is both offered and checked.
        /// </summary>
        protected override bool RecentEventsToShowApplies
        {
            get
            {
                return !CanOfferSortByResult
                    || !this.sortByResultWithTicking.Value;
            }
        }

        /// <summary>
        /// Sort by result needs exactly one radio control, exactly one course or class, no category
        /// results and no top-N; for example, selecting two classes or setting top 10 withdraws the
        /// option.
        /// </summary>
        private bool CanOfferSortByResult
        {
            get
            {
                return this.radioControls.Value.Length == 1
                    && this.courseClasses.Value.Length == 1
                    && !this.courseClasses.Selections.CategoryResults
                    && !this.topN.Value.HasValue;
            }
        }

        /// <summary>
        /// Decided by the combined-event helper from the course-based setting of the picker.
        /// </summary>
        private bool CanOfferCombinedResults
        {
            get
            {
                return this.combinedEventHelper.AreCombinedResultsToShow(this.courseClasses.CourseBased);
            }
        }

        /// <summary>
        /// Sorting by combined result is offered only when combined results are offered and checked
        /// and sort-by-result with ticking is also offered and checked.
        /// </summary>
        private bool CanOfferSortByCombinedResults
        {
            get
            {
                return CanOfferCombinedResults
                    && this.combinedEventResults.Value
                    && CanOfferSortByResult
                    && this.sortByResultWithTicking.Value;
            }
        }

        private void ChangeCourseClasses()
        {
            // the "nothing selected" check is undone when opening, to avoid grab in this event as the radio controls may not have had all columns removed from them.
            if (!this.IsOpening)
            {
                // Radio controls are refreshed before the selectors are configured, because
                // CanOfferSortByResult counts the selected radio controls.
                this.radioControls.RefreshData();
                ConfigureSelectors();
            }
        }

        private void ChangeCourseBased()
        {
            // Unlike a class change this runs even while opening; switching course-based also
            // changes what CanOfferCombinedResults reports.
            this.radioControls.RefreshData();
            ConfigureSelectors();
        }

        private void ChangeCategoryResults()
        {
            ConfigureSelectors();
        }

        private void ChangeUseTopN()
        {
            ConfigureSelectors();
        }

        private void ChangeSortByResult()
        {
            ConfigureSelectors();
        }

        private void ChangeCombinedEventResults()
        {
            ConfigureSelectors();
            // The column chooser is refreshed because ColumnApplies reads this checkbox for the
            // combined columns.
            RefreshColumnChooser();
        }

        private void ChangeCombinedEventPreviousResults()
        {
            // Only columns depend on this checkbox, so no selector needs to be shown or hidden.
            RefreshColumnChooser();
        }

        protected override void InitialiseSelectionControls()
        {
            base.InitialiseSelectionControls();

            // Reset before the scan so an earlier event's setting is not carried over; the loop
            // stops at the first course that can do time behinds.
            useTimeBehinds = false;
            foreach (Course course in this.courseClassSelectionHelper.AllCourses)
            {
                if (course.CanDoTimeBehind(true))
                {
                    useTimeBehinds = true;
                    break;
                }
            }

            this.courseClasses.Configure();

            // A new helper is made for the current event, and combined results start unchecked on
            // every initialise.
            combinedEventHelper = new CombinedEventHelper(this.DataTableCacheGet.Event);
            combinedEventResults.Value = false;
        }

        protected override void ConfigureSelectors()
        {
            base.ConfigureSelectors();

            // In full screen every selection control is hidden; otherwise the sort and combined
            // options also need their offer conditions.
            this.courseClasses.Visible = !this.Application.IsFullScreen;
            this.topN.Visible = !this.Application.IsFullScreen;
            this.sortByResultWithTicking.Visible = !this.Application.IsFullScreen && CanOfferSortByResult;

            this.combinedEventResults.Visible = !this.Application.IsFullScreen && CanOfferCombinedResults;
            this.combinedEventPreviousResults.Visible = !this.Application.IsFullScreen && CanOfferCombinedResults;
            this.combinedEventSortByCombined.Visible = !this.Application.IsFullScreen && CanOfferSortByCombinedResults;
        }

        protected override ICourseClass[] SelectedCourseClassesForSelectionLabel
        {
            get { return this.courseClasses.Value; }
        }

        protected override CommentaryData[] RefreshData(TimeSpan refreshTime, TimeSpan recentIsAfter)
        {
            // Flags stay None unless combined results are offered, even if the checkboxes are
            // still ticked from an earlier selection.
            CommentaryData.CombinedEventOptions combinedEventOptions = CommentaryData.CombinedEventOptions.None;
            if (CanOfferCombinedResults)
            {
                if (combinedEventResults.Value)
                {
                    combinedEventOptions |= CommentaryData.CombinedEventOptions.CalcResults;
                }
                if (combinedEventPreviousResults.Value)
                {
                    combinedEventOptions |= CommentaryData.CombinedEventOptions.CalcPreviousResults;
                }
                // SortByResults is added only when sorting by combined result is offered, which
                // also requires the single-class, ticking mode.
                if (CanOfferSortByCombinedResults
                    && combinedEventSortByCombined.Value)
                {
                    combinedEventOptions |= CommentaryData.CombinedEventOptions.SortByResults;
                }
            }

            // The multi-class query is used unless ticking mode is active; it takes recentIsAfter,
            // the category flag and the top-N limit.
            if (!CanOfferSortByResult
                || !this.sortByResultWithTicking.Value)
            {
                return CommentaryData.GetDataCourseClasses(refreshTime, recentIsAfter, this.storedResultCache, this.combinedEventHelper, combinedEventOptions, this.radioControls.Value, this.courseClasses.Value, this.courseClasses.Selections.CategoryResults, this.courseClasses.Selections.HandicapResults, this.courseClasses.Selections.Eligibility, this.topN.Value).ReturnValue;
            }
            else
            {
                // Index 0 of both arrays is valid here because CanOfferSortByResult requires
                // exactly one radio control and one course or class; category results are passed
                // as null and the final true is set only on this path.
                return CommentaryData.GetDataCourseClass(refreshTime, this.storedResultCache, this.combinedEventHelper, combinedEventOptions, this.radioControls.Value[0], this.courseClasses.Value[0], null, this.courseClasses.Selections.HandicapResults, this.courseClasses.Selections.Eligibility, true).ReturnValue;
            }
        }

        protected override bool ColumnApplies(int columnNo)
        {
            // The Result column always applies in this view.
            if (columnNo == this.columns.Result.Number)
            {
                return true;
            }
            if (columnNo == this.columns.Behind.Number)
            {
                return this.useTimeBehinds;
            }
            // Each combined column needs combined results to be offered and its own checkbox
            // ticked, and the behind variants also need useTimeBehinds.
            if (columnNo == this.columns.CombinedResultPrevious.Number)
            {
                return CanOfferCombinedResults && this.combinedEventPreviousResults.Value;
            }
            if (columnNo == this.columns.CombinedBehindPrevious.Number)
            {
                return CanOfferCombinedResults && this.combinedEventPreviousResults.Value && this.useTimeBehinds;
            }
            if (columnNo == this.columns.CombinedResult.Number)
            {
                return CanOfferCombinedResults && this.combinedEventResults.Value;
            }
            if (columnNo == this.columns.CombinedBehind.Number)
            {
                return CanOfferCombinedResults && this.combinedEventResults.Value && this.useTimeBehinds;
            }
            return base.ColumnApplies(columnNo);
        }

        protected override string ColumnValue(CommentaryData data, int columnNo)
        {
            if (columnNo == this.columns.Category.Number)
            {
                // The category label replaces the base value only when category results are
                // selected and the row has categories.
                if (this.courseClasses.Selections.CategoryResults && data.Categories != null)
                {
                    return data.Categories.Label;
                }
                return base.ColumnValue(data, columnNo);
            }
            if (columnNo == this.columns.Behind.Number)
            {
                // Behind is formatted as actual only in ticking mode when the list is not sorted
                // by combined result; for example, with ticking on and combined sort checked it
                // stays approximate.
                TimeBehindSettings tbs = TimeBehindSettings.Approximate;
                if (CanOfferSortByResult
                    && this.sortByResultWithTicking.Value)
                {
                    if (!(CanOfferCombinedResults
                        && this.combinedEventResults.Value
                        && this.combinedEventSortByCombined.Value))
                    {
                        tbs = TimeBehindSettings.Actual;
                    }
                }
                // Formatting goes through the event's CombinedEvent, the same formatter used for
                // the combined behind columns.
                return data.EntryEvent.Event.CombinedEvent.FormatTimeBehind(data.TimeBehind, tbs);
            }
            if (columnNo == this.columns.CombinedResultPrevious.Number)
            {
                return data.CombinedResultPreviousString;
            }
            if (columnNo == this.columns.CombinedBehindPrevious.Number)
            {
                // The previous combined behind is always shown as approximate.
                return data.EntryEvent.Event.CombinedEvent.FormatTimeBehind(data.CombinedTimeBehindPrevious, TimeBehindSettings.Approximate);
            }
            if (columnNo == this.columns.CombinedResult.Number)
            {
                return data.CombinedResultString;
            }
            if (columnNo == this.columns.CombinedBehind.Number)
            {
                // The mirror of the Behind case: combined behind is actual only when ticking mode
                // is on and the list is sorted by combined result.
                TimeBehindSettings tbs = TimeBehindSettings.Approximate;
                if (CanOfferSortByResult
                    && this.sortByResultWithTicking.Value
                    && CanOfferCombinedResults
                    && this.combinedEventResults.Value
                    && this.combinedEventSortByCombined.Value)
                {
                    tbs = TimeBehindSettings.Actual;
                }
                return data.EntryEvent.Event.CombinedEvent.FormatTimeBehind(data.CombinedTimeBehind, tbs);
            }
            return base.ColumnValue(data, columnNo);
        }
    }
}
