/*
 * Shows the current course variant's controls on a map in a licence-restricted view. The map
 * control is created in DelayedBuild, and it is loaded and redrawn each time the view opens with
 * data.
 */
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class MapCourseVariantView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetCourseVariant>, ILicenceRestrictedView
    {
        private MapControlWithMapSelector mapControlWithMapSelector;

        public MapCourseVariantView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            mapControlWithMapSelector = new MapControlWithMapSelector(this);
        }

        public override string GetName()
        {
            return "Map Course";
        }

        public Base.LicenceDetails.Products LicenceProductRequired()
        {
            return Base.LicenceDetails.Products.SIThreeTimingCombinedEvents;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The controls are set and the map is redrawn on every open, so the map follows
            // whichever course variant the data cache currently holds.
            mapControlWithMapSelector.SetMapFeatures(DataTableCacheGet.CourseVariant.Controls, true);
            mapControlWithMapSelector.RefreshMap();
        }
    }
}
