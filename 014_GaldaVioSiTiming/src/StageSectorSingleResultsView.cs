/*
 * Single-results view for best stage sectors. Its results things are sector keys from the course,
 * and it is offered only for courses that use stages and have sector controls. Each row's time
 * comes from the entry's stage times for the chosen key.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class StageSectorSingleResultsView : SingleResultsViewBase<StageTimeKey>, ICourseTypeRestrictedView
	{
		#region Constructor

		public StageSectorSingleResultsView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		#endregion

		#region Overriden Methods

		protected override string ResultsName
		{
			get
			{
				return "Sector";
			}
		}

		/// <summary>Returns whether the view supports the given course.</summary>
		/// <param name="course">Course to check.</param>
		/// <returns>Whether view supports.</returns>
		public bool CourseAllowed(Course course)
		{
			return course.UseStages && course.GotStageSectorControls;
		}

		private void ChangeWantTotal()
		{
			Refresh();
		}

		protected override StageTimeKey[] GetResultsThings(Course course)
		{
			return StageTimeKey.GetBestSectorKeys(course);
		}
		
		/// <summary>
		/// Left empty so keys stay in the order GetBestSectorKeys returns them, even when several
		/// courses are shown.
		/// </summary>
		protected override void SortResultsThings(StageTimeKey[] resultsThings, bool multipleCourses)
		{
		}

		protected override EntryEvent[] GetResults(EntryEvent[] results, bool isHandicap,
			EligibilityFieldResult eligibility, StageTimeKey resultThing)
		{
			// Empty input returns an empty array straight away, without calling the stage results
			// lookup.
			if (results.Length == 0)
				return new EntryEvent[0];
			
			return EntryEvent.GetResultsForIndividualStage(results, isHandicap, eligibility, null, resultThing);
		}

		protected override string GetResultTime(EntryEvent result, StageTimeKey resultThing)
		{
			return result.StageTimes.ResultForDisplay(resultThing);
		}
		
		#endregion

		/// <summary>
		/// Explicit implementation that exposes the base view's cache to the course-type
		/// restriction interface.
		/// </summary>
		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get { return DataTableCacheGet; }
		}
	}
}
