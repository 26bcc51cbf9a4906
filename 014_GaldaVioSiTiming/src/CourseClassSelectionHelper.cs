/*
 * Caches every course and class of a view's event and filters them through an optional course
 * delegate. The constructor registers GetCourses to run again when the view reloads data after a
 * transaction. The arrays stay null until GetCourses is first called. A class counts as applicable
 * when its course passes the delegate.
 */
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class CourseClassSelectionHelper<T> : IAllCoursesAndClasses where T : DataTableCacheGetEvent
	{
	
		private View<SiTiming, SiTimingDatabase, T> view;
		
		private CourseAppliesDelegate courseAppliesDelegate;

		private Course[] allCourses;
		private Class[] allClasses;
		
		public CourseClassSelectionHelper(View<SiTiming, SiTimingDatabase, T> view)
		{
			this.view = view;
			this.view.AddTransactionReloadData(GetCourses);
		}
		
		public void GetCourses()
		{
			allCourses = Course.GetCoursesForEvent(view.DataTableCacheGet.Event);
			// Classes are loaded using the course array fetched just above.
			allClasses = Class.GetClassesForEventFast(view.DataTableCacheGet.Event, allCourses);
		}
	
		public CourseAppliesDelegate AppliesDelegate
		{
			set {
				courseAppliesDelegate = value;
			}
		}
	
		public Course[] AllCourses
		{
			get {
				return allCourses;
			}
		}
		
		public Course[] ApplicableCourses
		{
			get {
				// With no delegate the cached array itself is returned; with one, a new filtered
				// array is built on each read.
				if (courseAppliesDelegate == null) {
					return AllCourses;
				} else {
					List<Course> courses = new List<Course>();
					foreach (Course course in AllCourses) {
						if (courseAppliesDelegate(course)) {
							courses.Add(course);
						}
					}
					return courses.ToArray();
				}		
			}
		}
		
		public Class[] AllClasses
		{
			get {
				return allClasses;
			}
		}

		public Class[] ApplicableClasses
		{
			get {
				if (courseAppliesDelegate == null) {
					return AllClasses;
				} else {
					List<Class> classes = new List<Class>();
					foreach (Class clazz in AllClasses) {
						// Classes are filtered by their course, so a class appears only if its
						// course passes the same test as ApplicableCourses.
						if (courseAppliesDelegate(clazz.Course)) {
							classes.Add(clazz);
						}
					}
					return classes.ToArray();
				}		
			}
		}
		
		public delegate bool CourseAppliesDelegate(Course course);
		
	}
  
}
