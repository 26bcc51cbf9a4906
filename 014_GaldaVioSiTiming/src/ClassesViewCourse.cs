/*
 * Lists the classes of the course held in the view's data cache, above a read-only box with the
 * course name. When built as a course-variant view, it hides itself for courses with more than one
 * variant.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	public class ClassesViewCourse
			: ClassesViewBase<DataTableCacheGetCourse>
	{
		TextBoxText courseName;
		bool isCourseVariantView;
		
		public ClassesViewCourse(SiTiming application, View parentView,
				bool isCourseVariantView)
				: base(application, parentView)
		{
			this.isCourseVariantView = isCourseVariantView;
		}

		protected override void DelayedBuild()
		{
			// The box must exist before OpenViewShowData writes the course name into it.
			courseName = new TextBoxText(this);
			courseName.Label = "Course";
			courseName.Enabled = false;
			
			base.DelayedBuild();	
		}
		
		protected override bool CanShowView()
		{
			bool isOk = base.CanShowView();
			
			// Example: a course whose Variants has length 2 hides the variant view, while lengths
			// 0 or 1 leave the base decision alone.
			if (isCourseVariantView
					&& DataTableCacheGet.Course.Variants.Length > 1)
			{
				isOk = false;
			}

			return isOk;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			courseName.Value = DataTableCacheGet.Course.Name;
		}

		protected override Class[] GetClasses()
		{
			return Class.GetClassesForCourse(DataTableCacheGet.Course);
		}
	}
}
