/*
 * Lists every control of one course variant as ticks, with the controls already marked
 * HideControlResults ticked when the view opens. Save writes the ticked state back in one
 * transaction, saving only the controls whose flag actually changed. The view refuses to open for
 * courses that use stages.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class HideCourseControlView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ISaveView, ILicenceRestrictedView
    {
        private CheckBoxList<CourseControl> hiddenControls;

        public HideCourseControlView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            hiddenControls = new CheckBoxList<CourseControl>(this, CheckBoxListStyle.Horizontal);
        }

        public override string GetName()
        {
            return "Hide/Show Controls Online";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.OnlineEntries;
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();


            CourseVariant courseVariant = this.DataTableCacheGet.CourseVariant;
            // Staged courses are excluded even when the base class would allow the view.
            if (courseVariant.Course.UseStages)
            {
                result = false;
            }
            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            
            List<CourseControl> allCourseControls = new List<CourseControl>();
            List<CourseControl> alreadyHiddenControls = new List<CourseControl>();
            
            foreach (var cc in this.DataTableCacheGet.CourseVariant.Controls)
            {
                allCourseControls.Add(cc);
                if (cc.HideControlResults)
                {
                    alreadyHiddenControls.Add(cc);
                }
            }
            // The full list is set before the ticked values, so each ticked item refers to an
            // entry already in the list.
            hiddenControls.SetDataDirect(allCourseControls.ToArray());
            hiddenControls.Value = alreadyHiddenControls.ToArray();
        }

        /// <summary>
        /// Stores the ticked state on each control of the variant whose setting changed.
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate (GaldaVio.Data.DataTransaction transaction)
            {
                // Copies the ticked items into a list so that each control can be checked against
                // it with Contains.
                List<CourseControl> hidden = new List<CourseControl>(hiddenControls.Value);
                foreach (CourseControl cc in this.DataTableCacheGet.CourseVariant.Controls)
                {
                    // Controls whose flag already matches are neither changed nor saved.
                    if (cc.HideControlResults != hidden.Contains(cc))
                    {
                        cc.HideControlResults = hidden.Contains(cc);
                        cc.Save(transaction, false, false);
                    }
                }
            });
        }
    }
}
