/*
 * Drives a "Results at" dropdown that chooses between final results and interim results at control
 * visits gathered from every course. Configure builds the choices from the helper's courses.
 * ChangeDropDown compares each new choice with the remembered oldValue to decide which of two
 * optional callbacks to fire. CourseApplies then tells callers whether a course fits the current
 * choice.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class InterimResultsControl : IControl
    {
        /// <summary>
        /// Supplies the courses that Configure scans.
        /// </summary>
        private IAllCoursesAndClasses courseClassSelectionHelper;
        private bool includeLatestIfPossible;
        private ChangeInterimResultsDelegate changeResultsAtDelegate;
        private ChangeInterimResultsDelegate changeValidatedDelegate;

        private DropDownList<SiTimingBase.InterimResultSettings> resultsAt;
        private SiTimingBase.InterimResultSettings oldValue;  // initially set to null to avoid accidentally triggering stuff

        public delegate void ChangeInterimResultsDelegate();

        /// <summary>
        /// A course supports the latest option when it returns at least one visit for the true
        /// argument.
        /// </summary>
        private static bool LatestPossible(Course course)
        {
            return course.ControlMasterInterimResultVisits(true).Length > 0;
        }

        public InterimResultsControl(WinBase.LayoutBase layoutBase, IAllCoursesAndClasses courseClassSelectionHelper, bool includeLatestIfPossible)
        {
            this.courseClassSelectionHelper = courseClassSelectionHelper;
            this.includeLatestIfPossible = includeLatestIfPossible;
            this.resultsAt = new DropDownList<SiTimingBase.InterimResultSettings>(layoutBase);
            this.resultsAt.Label = "Results at";
            this.resultsAt.ChangeDelegate = this.ChangeDropDown;
            this.resultsAt.BlankMode = DropDownListBlankMode.PickFirstOnClear;
        }

        public ChangeInterimResultsDelegate ChangeResultsAtDelegate
        {
            set
            {
                this.changeResultsAtDelegate = value;
            }
        }

        public ChangeInterimResultsDelegate ChangeValidatedDelegate
        {
            set
            {
                this.changeValidatedDelegate = value;
            }
        }

        /// <summary>
        /// A change of result point fires changeResultsAtDelegate: to or from Final, between latest
        /// and a fixed visit, or to another visit. A change that keeps the same point fires
        /// changeValidatedDelegate instead. Either delegate may be unset.
        /// </summary>
        private void ChangeDropDown()
        {
            if (this.resultsAt.Value != this.oldValue)
            {
                if (this.resultsAt.Value == null || this.oldValue == null)
                {
                    if (this.changeResultsAtDelegate != null)
                    {
                        this.changeResultsAtDelegate();
                    }
                }
                else
                {
                    if (this.resultsAt.Value.IsLatest != this.oldValue.IsLatest)
                    {
                        if (this.changeResultsAtDelegate != null)
                        {
                            this.changeResultsAtDelegate();
                        }
                    }
                    else if (!this.resultsAt.Value.IsLatest && !this.oldValue.IsLatest &&
              this.resultsAt.Value.ControlMasterInterimResultVisit != this.oldValue.ControlMasterInterimResultVisit)
                    {
                        if (this.changeResultsAtDelegate != null)
                        {
                            this.changeResultsAtDelegate();
                        }
                    }
                    else
                    {
                        if (this.changeValidatedDelegate != null)
                        {
                            this.changeValidatedDelegate();
                        }
                    }
                }
                // Remembered so the next change is compared against this selection.
                this.oldValue = this.resultsAt.Value;
            }
        }

        /// <summary>
        /// The list always starts with Final (null). With addFromCurrentEvent, each distinct visit
        /// across all courses then adds two entries, one per flag value, in CompareAcrossCourses
        /// order.
        /// </summary>
        public void Configure(bool addFromCurrentEvent = true)
        {
            List<DropDownList<SiTimingBase.InterimResultSettings>.DropDownListData> data = new List<DropDownList<SiTimingBase.InterimResultSettings>.DropDownListData>();
            data.Add(new DropDownList<SiTimingBase.InterimResultSettings>.DropDownListData("Final", null));
            if (addFromCurrentEvent)
            {
                bool someCourseHasLatest = false;
                List<ControlMasterInterimResultVisit> visitsMasterCodesUsedList = new List<ControlMasterInterimResultVisit>();
                foreach (Course course in this.courseClassSelectionHelper.AllCourses)
                {
                    foreach (ControlMasterInterimResultVisit masterInterimResultVisit in course.ControlMasterInterimResultVisits(false))
                    {
                        if (!visitsMasterCodesUsedList.Contains(masterInterimResultVisit))
                        {
                            visitsMasterCodesUsedList.Add(masterInterimResultVisit);
                        }
                    }
                    if (InterimResultsControl.LatestPossible(course))
                    {
                        someCourseHasLatest = true;
                    }
                }
                SiTimingBase.ControlMasterInterimResultVisit[] visitsMasterCodesUsed = visitsMasterCodesUsedList.ToArray();
                // Sorting happens before the null visit is prepended, so that entry stays first.
                Array.Sort(visitsMasterCodesUsed, new Comparison<ControlMasterInterimResultVisit>(ControlMasterInterimResultVisit.CompareAcrossCourses));
                // Example: visits A and B, with latest possible and included, give Final, null
                // twice, A twice, B twice.
                if (someCourseHasLatest && this.includeLatestIfPossible)
                {
                    visitsMasterCodesUsedList.Clear();
                    visitsMasterCodesUsedList.Add(null);
                    visitsMasterCodesUsedList.AddRange(visitsMasterCodesUsed);
                    visitsMasterCodesUsed = visitsMasterCodesUsedList.ToArray();
                }
                foreach (ControlMasterInterimResultVisit visitMasterCodesUsed in visitsMasterCodesUsed)
                {
                    data.Add(new DropDownList<SiTimingBase.InterimResultSettings>.DropDownListData(new SiTimingBase.InterimResultSettings(visitMasterCodesUsed, true)));
                    data.Add(new DropDownList<SiTimingBase.InterimResultSettings>.DropDownListData(new SiTimingBase.InterimResultSettings(visitMasterCodesUsed, false)));
                }
            }
            this.resultsAt.Data = data.ToArray();
            // Syncs oldValue with whatever the reloaded list now holds, so the reload itself is
            // not later reported as a change.
            this.oldValue = this.resultsAt.Value;

            this.SetVisible();
        }

        public SiTimingBase.InterimResultSettings Value
        {
            get
            {
                return this.resultsAt.Value;
            }
            // A value not among the current entries is ignored and the selection stays as it was.
            // oldValue is updated as well, so ChangeDropDown's next comparison starts from the new
            // value.
            set
            {
                foreach (DropDownList<SiTimingBase.InterimResultSettings>.DropDownListData item in this.resultsAt.Data)
                {
                    if (item.Data == value)
                    {
                        this.resultsAt.Value = value;
                        this.oldValue = value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Final applies to every course, and latest applies where LatestPossible holds. A specific
        /// visit applies only to courses whose visits include that same visit.
        /// </summary>
        public bool CourseApplies(Course course)
        {
            if (this.resultsAt.Value == null)
            {
                return true;
            }
            if (this.resultsAt.Value.IsLatest)
            {
                return LatestPossible(course);
            }
            return Array.Exists<ControlMasterInterimResultVisit>(
                course.ControlMasterInterimResultVisits(false),
                delegate (ControlMasterInterimResultVisit findInterimResultVisit)
                {
                    return findInterimResultVisit == this.resultsAt.Value.ControlMasterInterimResultVisit;
                }
            );
        }

        private bool visible = true;
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
                this.SetVisible();
            }
        }

        private void SetVisible()
        {
            // Hidden whenever only Final is offered, whatever Visible says.
            this.resultsAt.Visible = this.visible && this.resultsAt.Data.Length > 1;
        }

        public bool Enabled
        {
            set
            {
                this.resultsAt.Enabled = value;
            }
        }
    }
}
