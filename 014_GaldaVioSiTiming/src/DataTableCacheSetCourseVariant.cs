/*
 * Cache writer for a course variant. A refresh searches the variants of the Course supplied by the
 * view's own cache reader, which T is required to be.
 */
using System;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheSetCourseVariant<T> : DataTableCacheSetBaseSiTiming<CourseVariant> where T : DataTableCacheGetBaseSiTiming, IDataTableCacheGetCourse
    {
        IDataTableCacheGetCourse dataTableCacheGet;

        public DataTableCacheSetCourseVariant(WinBase.View<SiTiming, T> view, CourseVariant courseVariant)
            : base(view, courseVariant)
        {
            dataTableCacheGet = view.DataTableCacheGet;
        }

        /// <summary>
        /// Linear scan by ID; returns null when no course is cached or when none of its variants
        /// has the given id.
        /// </summary>
        protected override DataTable DoRefresh(Guid id)
        {
            Course course = dataTableCacheGet.Course;
            if (course == null)
            {
                return null;
            }

            foreach (CourseVariant courseVariant in course.Variants)
            {
                if (courseVariant.ID == id)
                {
                    return courseVariant;
                }
            }

            return null;
        }
    }
}
