/*
 * Deletes a single course variant; once its cached data is deleted, it signals deletion of the
 * variant first and then of its course.
 */
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DeleteCourseSingleVariantView : DeleteCourseView<DataTableCacheGetCourseVariant>
    {

        public DeleteCourseSingleVariantView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        protected override void DataTableCacheDeleted()
        {
            DataTableCacheGet.CourseVariantDeleted();
            DataTableCacheGet.CourseDeleted();
        }


    }
}
