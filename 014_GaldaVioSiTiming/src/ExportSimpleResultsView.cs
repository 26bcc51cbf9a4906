using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ExportSimpleResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ICourseTypeRestrictedView
	{
		private CsvControl filename;
		private CheckBox useTimeOfDay;

		public ExportSimpleResultsView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{

		}

		protected override void DelayedBuild()
		{
			filename = new CsvControl(this, false);
			filename.Label = "Filename";
			useTimeOfDay = new CheckBox(this);
			useTimeOfDay.Text = "Use Time of Day (as opposed to Elapsed time)?";

			Button save = new Button(this);
			save.SetAction(WinActions.SAVE);
		}

		public override string GetName()
		{
			return "Export Simple Results";
		}

		public bool CourseAllowed(Course course)
		{
			return course.SplitsReportingCourse(null, false).Length > 0;
		}

		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet => base.DataTableCacheGet;

		/// <summary>
		/// Returns the first split at the given course control number that also has a time of day;
		/// splits without a control number or time are skipped, and null means none matched.
		/// </summary>
		private static StoredSplit? GetSplitAt(StoredResultAt resultAt, int controlNumberAt)
		{
			foreach (StoredSplit split in resultAt.Splits)
			{
				if (split.CourseControlNumber != null && controlNumberAt == split.CourseControlNumber.Value && split.TimeOfDay != null)
				{
					return split;
				}
			}
			return null;
		}
	}
}
