/*
 * Loads an event's courses and classes once, then filters both through an optional predicate on
 * courses. A class passes only when its course passes, so both lists follow the same filter.
 * GetCourses must run before the getters.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class CourseClassSelectionHelper
	{
		public delegate bool CourseAppliesDelegate(
				Course course);

		private CourseAppliesDelegate courseAppliesDelegate = null;
		private Course[] allCourses = null;
		private Class[] allClasses = null;
		
		public CourseClassSelectionHelper()
		{
			
		}
		
		/// <summary>
		/// Until this runs both arrays are null, and the getters return or iterate null.
		/// </summary>
		public void GetCourses(Event eventObj)
		{
			allCourses = Course.GetCoursesForEvent(eventObj);
			allClasses = Class.GetClassesForEventFast(eventObj, allCourses);
		}
		
		public CourseAppliesDelegate AppliesDelegate
		{
			set
			{
				this.courseAppliesDelegate = value;
			}
		}

		public Course[] AllCourses
		{
			get
			{
				return allCourses;
			}
		}
		
		/// <summary>
		/// Each read runs the predicate again and builds a new array; with no predicate the stored
		/// array itself is returned.
		/// </summary>
		public Course[] ApplicableCourses
		{
			get
			{
				if (courseAppliesDelegate == null)
				{
					return AllCourses;
				}
				List<Course> compatibleCourses = new List<Course>();
				foreach (Course course in AllCourses)
				{
					if (courseAppliesDelegate(course))
					{
						compatibleCourses.Add(course);	
					}
				}
				return compatibleCourses.ToArray();
			}
		}

		public Class[] AllClasses
		{
			get
			{
				return allClasses;
			}
		}
		
		/// <summary>
		/// A class is kept or dropped by testing its Course with the same predicate the courses
		/// use.
		/// </summary>
		public Class[] ApplicableClasses
		{
			get
			{
				if (courseAppliesDelegate == null)
				{
					return AllClasses;
				}
				List<Class> compatibleClasses = new List<Class>();
				foreach (Class cls in AllClasses)
				{
					if (courseAppliesDelegate(cls.Course))
					{
						compatibleClasses.Add(cls);	
					}
				}
				return compatibleClasses.ToArray();
			}
		}
		
	}
}
