/*
 * Exports complex scoring results as CSV for a chosen course or class. The view needs a licence
 * product and only offers courses flagged for complex scoring. On opening it shows each option
 * checkbox only when that option can change the output. It then reloads the cached courses before
 * it configures the course/class selector. WriteFile builds the CSV from the current selection and
 * the visible options, and throws when there is nothing to export.
 */
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ComplexScoringExportCSVView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ILicenceRestrictedView, ICourseTypeRestrictedView
	{
		
		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
		private CourseClassSelectionControl courseClass;
		
		private CheckBox calculatedTimeFormat;
		private CheckBox includePositions;
		private CsvControl csvFile;
		
		public ComplexScoringExportCSVView(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}
		
		protected override void DelayedBuild()
		{
			courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
			courseClassSelectionHelper.AppliesDelegate = CourseApplies;
			courseClass = new CourseClassSelectionControl(this, courseClassSelectionHelper);
			calculatedTimeFormat = new CheckBox(this);
			calculatedTimeFormat.Text = "Export Time columns using the Calculated format?";
			includePositions = new CheckBox(this);
			includePositions.Text = "Include position(s)? This will also sort by position and exclude non-starters.";
			csvFile = new CsvControl(this, false, null);
			csvFile.Label = "Filename";
			Button button = new Button(this);
			button.SetAction(WinAction.WriteFile);
		}
		
		public override string GetName()
		{
			return "Complex Scoring CSV Results";
		}
		
		//  ILicenceRestrictedView.LicenceProductRequired
		public LicenceDetails.Products LicenceProductRequired()
		{
			return LicenceDetails.Products.EventorResultPublishing;
		}
		
		//  ICourseTypeRestrictedView.CourseAllowed
		public bool CourseAllowed(Course course)
		{
			return course.ComplexScoring;
		}
		
		protected override void OpenViewShowData() 
		{
			// GetCourses must run before Configure, because the selector builds its lists from the
			// helper's cached course and class arrays.
			base.OpenViewShowData();
			calculatedTimeFormat.Visible = ShowCalculatedTimeFormat;
			includePositions.Visible = ShowIncludePositions;
			courseClassSelectionHelper.GetCourses();
			courseClass.Configure();
		}
		
		private bool CourseApplies(Course course)
		{
			return course.ComplexScoring;
		}
		
		private bool ShowCalculatedTimeFormat
		{
			get {
				Event evt = DataTableCacheGet.Event;
				// The time format choice only matters when the event's calculation and display
				// formats differ, so the checkbox is hidden otherwise.
				return evt.CombinedEvent.TimeFormat(TimeFormatType.Calculation) != evt.CombinedEvent.TimeFormat(TimeFormatType.Display);
			}
		}
		
		private bool ShowIncludePositions
		{
			get {
				// Positions are offered only when the event has no non-competitive sort order.
				return DataTableCacheGet.Event.CombinedEvent.NonCompetitiveEventSortOrder == null;
			}
		}

		public void WriteFile()
		{
			csvFile.WriteFile(GetName(), delegate
			{
				// A hidden checkbox counts as unchecked even if its stored value is true, so a
				// choice from an earlier event does not leak into the export.
				TimeFormatType timeFormatType = calculatedTimeFormat.Visible && calculatedTimeFormat.Value ? TimeFormatType.Calculation : TimeFormatType.Display;
				// CourseClass is the selected class, or the course when no class is chosen.
				CSV csv = CalculatedResult.ExportComplexScoringCsv(courseClass.CourseClass, timeFormatType, includePositions.Visible && includePositions.Value);
				if (csv == null)
				{
					throw new System.ApplicationException("No complex scoring results to export.");
				}
				return csv;
			});
		}

		/// <summary>
		/// Explicit interface member that exposes the view's cache to code working through
		/// ICourseTypeRestrictedView.
		/// </summary>
		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet {
			get {
				return DataTableCacheGet;
			}
		}
		
	}
	
}
