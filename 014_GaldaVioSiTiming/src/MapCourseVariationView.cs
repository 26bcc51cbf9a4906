/*
 * Map view for one named variation of the course held in the data cache, drawn through the base
 * map view. The view is shown only when CourseOrVariationViewBase.ShowControls allows it for that
 * course and this view's course-view flag. The variation to draw is chosen by setting
 * VariationName before the view opens.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using System.Windows.Forms;
using GaldaVio.WinBase;
using GaldaVio.GPS;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public class MapCourseVariationView : MapControlsViewBase
    {
        /// <summary>
        /// Passed to ShowControls to decide whether this view may be shown.
        /// </summary>
        bool onCourseView;
        string variationName;

        public MapCourseVariationView(SiTiming application, View parentView, bool onCourseView)
            : base(application, parentView)
        {
            this.onCourseView = onCourseView;
        }
        public override string GetName()
        {
            return "Map Course";
        }
        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();

            if (!CourseOrVariationViewBase.ShowControls(DataTableCacheGet<Course>(), onCourseView))
            {
                canShowView = false;
            }

            return canShowView;
        }
        protected override IMapFeature[] Controls
        {
            get
            {
                // Looked up by name on every read, and the base reads this on open and on each
                // refresh, so VariationName should be set before the view opens.
                IMapFeature[] variation = DataTableCacheGet<Course>().GetVariationByName(variationName);

                return variation;
            }
        }
        public string VariationName
        {
            set
            {
                this.variationName = value;
            }
        }
    }
}
