/*
 * Single-results view for whole stages, offered only for courses that use stages. Stage names are
 * the results things. GetResults turns the chosen name into a StageTimeKey, picking either the
 * best run or the total from the checkbox. It keeps that key in a field so GetResultTime formats
 * every row with the same key. The checkbox appears only for stages with a finish that counts more
 * than one run, and changing it refreshes the view.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class StageSingleResultsView : SingleResultsViewBase<string>, ICourseTypeRestrictedView
	{
		#region Controls

		private CheckBox wantTotal;

		#endregion

		#region Constructor

		public StageSingleResultsView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		#endregion

		#region Control building methods

		protected override void CreateExtraSelectionControls()
		{
			base.CreateExtraSelectionControls();

			wantTotal = new CheckBox(this);						
			wantTotal.Text = "Use the \"Total\" of times for the stage? (Not the Best single run)";
			wantTotal.ChangeDelegate = ChangeWantTotal;
		}

		#endregion

		#region Overriden Methods

		protected override string ResultsName
		{
			get
			{
				return "Stage";
			}
		}

		/// <summary>Returns whether the view supports the given course.</summary>
		/// <param name="course">Course to check.</param>
		/// <returns>Whether view supports.</returns>
		public bool CourseAllowed(Course course)
		{
			return course.UseStages;
		}

		private void ChangeWantTotal()
		{
			Refresh();
		}

		protected override void RefreshExtraSelectionControls(ICourseClass selectedCourseClass, string selectedResultsThing)
		{
			// show the total checkbox only if the stage has at least one stage finish with more than one time counting
			bool thisStageHasMultipleCountingRuns = false;
			// With no course or class, or no stage picked, the flag stays false and the checkbox
			// is hidden.
			if (selectedCourseClass != null && !String.IsNullOrEmpty(selectedResultsThing))
			{
				foreach (CourseVariant cv in selectedCourseClass.CourseDetails.Variants)
				{
					foreach (CourseControl cc in cv.Controls)
					{
						// Every variant's controls are scanned and one match is enough; for
						// example, a stage finish counting 2 runs shows the box.
						if (cc.IsStageFinish && cc.StageName == selectedResultsThing && cc.StageRunsToCount > 1)
						{
							thisStageHasMultipleCountingRuns = true;
						}
					}
				}
			}

			wantTotal.Visible = thisStageHasMultipleCountingRuns;
		}

		protected override string[] GetResultsThings(Course course)
		{
			return course.StageNames;
		}
		
		protected override void SortResultsThings(string[] resultsThings, bool multipleCourses)
		{
			// Names from a single course keep their course order; names merged from several
			// courses are sorted alphabetically.
			if (multipleCourses)
			{
				Array.Sort(resultsThings);
			}
		}

		/// <summary>
		/// GetResults sets this and GetResultTime reads it, so GetResults must run before the times
		/// for its rows are asked for.
		/// </summary>
		private StageTimeKey key;

		protected override EntryEvent[] GetResults(EntryEvent[] results, bool isHandicap,
			EligibilityFieldResult eligibility, string resultThing)
		{
			if (results.Length == 0)
				return new EntryEvent[0];

			// The key is built from the first entry's class, and that one key is used for all
			// entries.
			key = StageTimeKey.GetSingleStageKey(results[0].Class, resultThing, wantTotal.Value);
			return EntryEvent.GetResultsForIndividualStage(results, isHandicap, eligibility, null, key);
		}

		protected override string GetResultTime(EntryEvent result, string resultThing)
		{
			return result.StageTimes.ResultForDisplay(key);
		}
		
		#endregion

		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get { return DataTableCacheGet; }
		}
	}
}
