/*
 * Builds a simplified individual-results monitor whose only extra selection is a course/class
 * picker. Its radio controls are every interim-result control master of the event, not those on
 * the chosen courses, so a change of class needs no radio refresh and ChangeRadioControls does
 * nothing. RefreshData passes the selected radio controls and classes to
 * GetDataCourseClassesSimple, with no stored result cache, combined-event options, category flags
 * or top-N limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.CommentaryData;

namespace GaldaVio.SiTiming
{
    public class MonitorControlViewIndividualSimple : MonitorControlViewIndividualBase
    {
        #region Controls
        /// <summary>
        /// Its Value feeds both the selection label and the data query.
        /// </summary>
        private CourseClassMultiSelectControl courseClasses;
        #endregion Controls

        public MonitorControlViewIndividualSimple(SiTiming application, WinBase.View parentView, bool testing)
            : base(application, parentView, testing)
        {
        }

        protected override void CreateSelectionControls()
        {
            // The helper is created before the picker, which takes it in its constructor.
            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            #region courseClasses
            this.courseClasses = new CourseClassMultiSelectControl(this, courseClassSelectionHelper, true);
            #endregion courseClasses

            base.CreateSelectionControls();
        }

        protected override ControlMasterInterimResultVisit[] GetRadioControls(out bool selectionMade)
        {
            // Always true because the radio list below does not depend on any selection.
            selectionMade = true;

            List<ControlMasterInterimResultVisit> allRadioControls = new List<ControlMasterInterimResultVisit>();
            foreach (ControlMaster controlMaster in this.DataTableCacheGet.Event.GetControlMastersInterimResults())
            {
                // Each event-wide control master is wrapped as a visit with the constant arguments
                // false and null.
                allRadioControls.Add(new ControlMasterInterimResultVisit(controlMaster, false, null));
            }

            return allRadioControls.ToArray();
        }

        protected override void ChangeRadioControls()
        {
        }

        protected override string ViewName
        {
            get 
            {
                // The suffix keeps this view's name distinct from the base individual view.
                return base.ViewName + " Simple";
            }
        }

        protected override void InitialiseSelectionControls()
        {
            base.InitialiseSelectionControls();

            this.courseClasses.Configure();
        }

        protected override void ConfigureSelectors()
        {
            base.ConfigureSelectors();

            // The picker is hidden in full screen, like the other selection controls.
            this.courseClasses.Visible = !this.Application.IsFullScreen;
        }

        protected override ICourseClass[] SelectedCourseClassesForSelectionLabel
        {
            get { return this.courseClasses.Value; }
        }

        protected override CommentaryData[] RefreshData(TimeSpan refreshTime, TimeSpan recentIsAfter)
        {
            // Uses the simple query, so no stored result cache or combined-event helper is
            // involved.
            return CommentaryData.GetDataCourseClassesSimple(refreshTime, recentIsAfter, this.radioControls.Value, this.courseClasses.Value); 
        }
    }
}
