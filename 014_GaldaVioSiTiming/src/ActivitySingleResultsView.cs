/*
 * Supplies the activity parts of a single-results view. Each results thing is an activity name
 * taken from a course, results are filtered per activity, and the shown time is that activity's
 * total time. The view is hidden when the event has activity reporting turned off.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ActivitySingleResultsView : SingleResultsViewBase<string>
	{
		#region Constructor

		public ActivitySingleResultsView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		#endregion

		#region Overriden Members

		protected override string ResultsName
		{
			get
			{
				return "Activity";
			}
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();

			// Activity reporting being off overrides whatever the base class decided.
			if (!DataTableCacheGet.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
				canShow = false;

			return canShow;
		}
		
		protected override string[] GetResultsThings(Course course)
		{
			return course.Activities(null);
		}
		
		protected override void SortResultsThings(string[] resultsThings, bool multipleCourses)
		{
			// The names are sorted in place only when the event option asks for it; otherwise the
			// course's own order is kept.
			if (DataTableCacheGet.Event.GetActivityOption(ActivityOptions.SortActivitiesAlphabetically))
			{
				Array.Sort(resultsThings);
			}
		}
		
		protected override EntryEvent[] GetResults(EntryEvent[] results, bool isHandicap,
			EligibilityFieldResult eligibility, string resultThing)
		{
			return EntryEvent.GetResultsForIndividualActivity(results, isHandicap, eligibility, null, resultThing);
		}

		protected override string GetResultTime(EntryEvent result, string resultThing)
		{
			TimeSpan? time = result.GetActivityTime(resultThing).TotalTime;
			// An entry with no total time for this activity shows a blank cell, not a formatted
			// zero.
			if (time != null)
				return result.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time);
			
			return String.Empty;
		}
		
		#endregion
	}
}
