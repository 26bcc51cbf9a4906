/*
 * Shows the cached course variant's course name as read-only text and its list of controls. The
 * variant is read from the data cache each time the view opens. The view is offered only when the
 * course can use the stage control.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
	public class CourseControlsForStagesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant> {
	
		TextBoxText courseName;
		CourseControlsControl courseControlsControl;
	
		public CourseControlsForStagesView(SiTiming application, View parentView) : base(application, parentView, false) {
			AddToNavigationPanel(new AddControlView(Application, this));
			courseControlsControl = new CourseControlsControl(this);
		}

		protected override void DelayedBuild() {
			courseName = new TextBoxText(this) { Label = "Course Name", Enabled = false };
			courseControlsControl.DelayedBuild();
		}

		public override string GetName() {
			return "View Controls";
		}

		/// <summary>
		/// The base result is kept but vetoed when the variant's course cannot use the stage
		/// control, so this view appears only beside the stage layout.
		/// </summary>
		protected override bool CanShowView() {
			bool canShowView = base.CanShowView();
			CourseVariant variant = DataTableCacheGet.CourseVariant;
			if(!StageControl<DataTableCacheGetCourseVariant>.CanUseStageControl(variant.Course)) {
				canShowView = false;
			}
			return canShowView;
		}

		protected override bool OpenViewFromChildReshowData {
			get {
				return true;
			}
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			CourseVariant variant = DataTableCacheGet.CourseVariant;
			courseName.Value = variant.Course.Name;
			courseControlsControl.ShowData(variant);
		}
	}
}
