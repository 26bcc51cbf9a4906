/*
 * Edits the lateness penalty settings stored as TimeLimitConfig on the finish control of a course
 * variant. The view can show only for time-result courses that have exactly one variant and a
 * finish control. On opening it shows the control's legend, configures the shared editor and loads
 * the current settings into it. Save writes the editor's value back to the same finish control in
 * a transaction.
 */
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public class ScorePenaltyView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ISaveView
	{
		private TextBoxText finishControlDisplay;

		private ScorePenaltyEditor<DataTableCacheGetCourseVariant> scorePenaltyEditor;

		public ScorePenaltyView(SiTiming application, View parentView)
			: base(application, parentView, horizontalFlow: false)
		{
		}

		protected override void DelayedBuild()
		{
			finishControlDisplay = new TextBoxText(this);
			finishControlDisplay.Label = "Control";
			finishControlDisplay.Required = false;
			finishControlDisplay.Enabled = false;
			// The editor is typed on the same cache getter as this view, so both read the course
			// variant from one source.
			scorePenaltyEditor = new ScorePenaltyEditor<DataTableCacheGetCourseVariant>(this);
		}

		public override string GetName()
		{
			return "Lateness Penalties";
		}

		protected override bool CanShowView()
		{
			bool result = base.CanShowView();
			CourseVariant courseVariant = base.DataTableCacheGet.CourseVariant;
			// Any single failing condition hides the view. For example, a time course with two
			// variants is hidden even if it has a finish control.
			if (courseVariant.Course.ResultMethod != ResultMethod.Time || courseVariant.Course.Variants.Length != 1 || courseVariant.FinishControl == null)
			{
				result = false;
			}
			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			CourseControl finishControl = base.DataTableCacheGet.CourseVariant.FinishControl;
			finishControlDisplay.Value = finishControl.Legend;
			// Configure runs before Display so the editor is set up before the control's values
			// are loaded into it.
			scorePenaltyEditor.Configure();
			scorePenaltyEditor.Display(finishControl);
		}

		void ISaveView.Save()
		{
			RunTransactionShowErrorOrClose(delegate (DataTransaction transaction)
			{
				// The finish control is read again inside the transaction, and only its
				// TimeLimitConfig is replaced before saving.
				CourseControl finishControl = base.DataTableCacheGet.CourseVariant.FinishControl;
				finishControl.TimeLimitConfig = scorePenaltyEditor.ValueForSave();
				finishControl.Save(transaction);
			});
		}
	}
}
