using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Add view that appears in the "Add Course Control to Course Variant" list
	/// but the control goes in below the stage control. Used for additional
	/// sectors within the stage.
	/// </summary>
	public class AddControlBelowStageControlView : AddControlView, ISaveView
	{
		public AddControlBelowStageControlView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();
			// When the course can still use a stage control, this view stays hidden until that
			// stage control exists.
			if (StageControl<DataTableCacheGetCourseVariant>.CanUseStageControl(DataTableCacheGet.CourseVariant.Course))
				canShow = false; // stage control must be created first
			return canShow;
		}
	}
}
