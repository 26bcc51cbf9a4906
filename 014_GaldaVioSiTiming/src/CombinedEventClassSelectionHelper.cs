/*
 * Holds two arrays of combined event classes for results, fetched from the same event: the false
 * flag fills AllClasses and the true flag fills AllCourses. Both stay null until GetCourses runs.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class CombinedEventClassSelectionHelper
	{
		CombinedEventClass[] allClasses;
		CombinedEventClass[] allCourses;

		public CombinedEventClassSelectionHelper()
		{

		}

		public void GetCourses(Event eventObj)
		{
			allClasses = CombinedEventClass.GetCoursesClassesForResults(eventObj, false).ReturnValue;
			allCourses = CombinedEventClass.GetCoursesClassesForResults(eventObj, true).ReturnValue;
		}

		public CombinedEventClass[] AllClasses
		{
			get
			{
				return allClasses;
			}
		}
		
		public CombinedEventClass[] AllCourses
		{
			get
			{
				return allCourses;
			}
		}
	}
}
