/*
 * Pairs a course drop-down with a class drop-down, filled from a CourseClassSelectionHelper's
 * applicable courses and classes. RefreshCourses rebuilds the course list, keeps the earlier
 * choice if it is still listed, picks a lone course automatically, and then calls RefreshClasses.
 * RefreshClasses lists classes for the chosen course, or all of them when none is chosen. It
 * empties the list when none of those classes prints its class name. The two refresh flags stop
 * the change handlers from acting while the lists are rebuilt. So the ChangeCourseClass callback
 * fires only for user changes. Configure should run only after the helper has loaded courses.
 */
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using EligibilityConfig = GaldaVio.SiTimingBase.EligibilityConfig;

namespace GaldaVio.SiTiming
{
	internal static class CourseClassSelectionControlHelper
	{
		/// <summary>
		/// Returns an empty array when the event has no eligibility fields; otherwise a leading
		/// "&lt;All&gt;" option with a null value, then one option per field.
		/// </summary>
		public static DropDownList<EligibilityFieldResult>.DropDownListData[] EligibilityData(CombinedEvent combinedEvent)
		{
			bool first = false;
			List<DropDownList<EligibilityFieldResult>.DropDownListData> result = new List<DropDownList<EligibilityFieldResult>.DropDownListData>();
			foreach (EligibilityConfig.EligibilityField eligibilityField in combinedEvent.Eligibility) {
				if (!first) {
					result.Add(new DropDownList<EligibilityFieldResult>.DropDownListData("<All>", null));
					first = true;
				}
				result.Add(new DropDownList<EligibilityFieldResult>.DropDownListData(eligibilityField.Name, new EligibilityFieldResult(eligibilityField, false)));
			}
			return result.ToArray();
		}
	}

	public class CourseClassSelectionControl
	{

		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
		
		private bool visible = true;
		private bool required = true;
		private bool singleCourseBehaviour = true;
		
		private ChangeCourseClassDelegate changeCourseClassDelegate;
		
		private bool settingCourseOnRefresh;
		private bool settingClassOnRefresh;
		
		private DropDownList<Course> course;
		private DropDownList<Class> classObj;

		public CourseClassSelectionControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper)
		{
			this.courseClassSelectionHelper = courseClassSelectionHelper;
			
			course = new DropDownList<Course>(view);
			course.Label = "Course";
			course.BlankMode = DropDownListBlankMode.AddBlankOption;
			course.ChangeDelegate = ChangeCourse;
			
			classObj = new DropDownList<Class>(view);
			classObj.Label = "Class";
			classObj.ChangeDelegate = ChangeClass;
		}
		
		public void Configure()
		{
			DoConfigure();
			SetVisible();
		}
		
		protected virtual void DoConfigure()	
		{
			RefreshCourses();
		}
		
		public ChangeCourseClassDelegate ChangeCourseClass
		{
			set {
				changeCourseClassDelegate = value;
			}
		}
		
		public void RefreshCourses()
		{
			// Set so that ChangeCourse ignores any change notification raised while the data and
			// value are replaced here.
			settingCourseOnRefresh = true;
			Course currentCourse = course.Value;
			bool foundCurrentCourse = false;
			List<DropDownList<Course>.DropDownListData> courses = new List<DropDownList<Course>.DropDownListData>();
			foreach (Course possibleCourse in courseClassSelectionHelper.ApplicableCourses) {
				courses.Add(new DropDownList<Course>.DropDownListData(possibleCourse.Name, possibleCourse));
				if (possibleCourse == currentCourse) {
					foundCurrentCourse = true;
				}
			}			
			course.Data = courses.ToArray();
			// Example: with single-course behaviour and exactly one applicable course, that course
			// is selected, and SetVisible then hides the drop-down.
			if (singleCourseBehaviour && courses.Count == 1) {
				course.Value = courses[0].Data;
			} else if (foundCurrentCourse) {
				course.Value = currentCourse;
			}
			settingCourseOnRefresh = false;
			// Runs after the flag is cleared and after course.Value is final, since the class list
			// is filtered by it.
			RefreshClasses();
		}

		private void RefreshClasses()
		{
			settingClassOnRefresh = true;
			Class currentClass = classObj.Value;
			bool foundCurrentClass = false;
			bool showClassName = false;
			List<DropDownList<Class>.DropDownListData> classes = new List<DropDownList<Class>.DropDownListData>();
			if (course.Value != null) {
				classObj.BlankMode = DropDownListBlankMode.AddBlankOption;
				// The "<All>" option has a null value, so picking it makes CourseClass fall back
				// to the whole course.
				classes.Add(new DropDownList<Class>.DropDownListData("<All>", null));
			} else {
				classObj.BlankMode = DropDownListBlankMode.AddBlankOption;
			}
			foreach (Class possibleClass in courseClassSelectionHelper.ApplicableClasses) {
				// With no course chosen, classes from all applicable courses are listed.
				if (course.Value == null || possibleClass.Course == course.Value) {
					classes.Add(new DropDownList<Class>.DropDownListData(possibleClass.Name, possibleClass));
					if (possibleClass.ShouldPrintClassName) {
						showClassName = true;
					}
					if (possibleClass == currentClass) {
						foundCurrentClass = true;
					}
				}
			}	
			if (!showClassName) {
				// When no listed class prints its name, the list is emptied, so SetVisible hides
				// the class drop-down and SetRequired stops requiring it.
				classes.Clear();
			}			
			classObj.Data = classes.ToArray();
			// Called after Data is assigned so that the required rule sees the new list length.
			SetRequired();
			// A previous class that is missing from the new list is cleared rather than kept.
			if (!foundCurrentClass) {
				classObj.Clear();
			}
			if (foundCurrentClass) {
				if (showClassName) {
					classObj.Value = currentClass;
				}
			}
			settingClassOnRefresh = false;
			RefreshCourseClassDependentItems();
		}
		
		private void ChangeCourse()
		{
			if (!settingCourseOnRefresh) {
				RefreshClasses();
				CourseClassChanged();
			}
		}
		
		private void ChangeClass()
		{
			if (!settingClassOnRefresh) {
				RefreshCourseClassDependentItems();
				CourseClassChanged();
			}
		}
		
		protected virtual void RefreshCourseClassDependentItems()
		{
		}
		
		/// <summary>
		/// Returns the class when one is chosen, otherwise the course, which may itself be null.
		/// </summary>
		public ICourseClass CourseClass
		{
			get {
				if (classObj.Value != null) {
					return classObj.Value;
				} else {
					return course.Value;
				}
			}
		}
		
		public bool UserSelectedCourseClass
		{
			get {
				// Only visible drop-downs count, so a lone course that was picked automatically
				// and hidden does not count as a user choice.
				return (classObj.Visible && classObj.Value != null) || (course.Visible && course.Value != null);
			}
		}
		
		public bool ShowClassName
		{
			get {
				// True when classes are listed but none is chosen, including when "<All>" is
				// picked.
				return classObj.Data.Length > 0 && classObj.Value == null;
			}
		}
		
		private void CourseClassChanged()
		{
			if (changeCourseClassDelegate != null) {
				changeCourseClassDelegate(CourseClass);
			}
		}
		
		public virtual bool Required
		{
			set {
				required = value;
				SetRequired();
			}
		}
		
		private void SetRequired()
		{
			course.Required = required;
			// The class is required only when the control is required and the list has entries.
			classObj.Required = (required && classObj.Data.Length > 0);
		}
		
		public bool Visible
		{
			get {
				return visible;
			}
			set {
				visible = value;
				SetVisible();
			}
		}
		
		protected virtual void SetVisible()
		{
			// The course drop-down is hidden when single-course behaviour applies and it holds
			// exactly one entry.
			course.Visible = (visible && !(singleCourseBehaviour && course.Data.Length == 1));
			classObj.Visible = (visible && classObj.Data.Length > 0);
		}
		
		/// <summary>
		/// Only stores the flag; it takes effect on the next RefreshCourses or SetVisible.
		/// </summary>
		public bool SingleCourseBehaviour
		{
			set {
				singleCourseBehaviour = value;
			}
		}
		
		/// <summary>
		/// Only visible drop-downs are cleared, so a hidden, automatically selected course keeps
		/// its value.
		/// </summary>
		public virtual void ClearUserChoices()
		{
			if (classObj.Visible) {
				classObj.Clear();
			}
			if (course.Visible) {
				course.Clear();
			}
		}

		public delegate void ChangeCourseClassDelegate(ICourseClass courseClass);
		
	}

}
