/*
 * Three abstract views share a flag that says whether they show a whole course or a single
 * variant. The base class uses ShowControls to decide whether per-control detail applies. A
 * variant view always shows it. A course view shows it only when the course has exactly one
 * variant and is not set up to use stage control. Child views hide themselves whenever
 * ShowControls is false. The main view fills a grid of course controls, opens a modify view when a
 * row is drilled into, and offers a confirmed "Copy Variant" that clones the controls into a new
 * numbered variant inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{

	#region CourseOrVariantViewBaseBase
	public abstract class CourseOrVariantViewBaseBase : View<SiTiming>
	{
		/// <summary>
		/// True when the view shows a course rather than one variant; ShowControls and every child
		/// view created here receive it.
		/// </summary>
		protected bool isCourseView;

		public CourseOrVariantViewBaseBase(SiTiming application, View parentView, bool isCourseView)
			: base(application, parentView, false)
		{
			this.isCourseView = isCourseView;
		}

		public CourseVariant GetCourseVariantOrOnlyVariant()
		{
			return Application.GetCourseVariantOrOnlyVariant(this);
		}

		/// <summary>
		/// Variant Name is irrelevant if only one variant
		/// </summary>
		protected bool ShowControls()
		{
			// Variant views skip the checks below; only course views can hide their controls.
			if (!isCourseView)
				return true;

			Course course = DataTableCacheGet<Course>();

			// Example: one variant without stages gives true. Two variants give false. One variant
			// with UseStages set also gives false when StageControl.CanUseStageControl accepts the
			// course.
			return course.Variants.Length == 1 && !(course.UseStages && StageControl.CanUseStageControl(course));
		}
	}
	#endregion

	#region CourseOrVariantChildViewBase
	public abstract class CourseOrVariantChildViewBase : CourseOrVariantViewBaseBase
	{
		public CourseOrVariantChildViewBase(SiTiming application, View parentView, bool isCourseView)
			: base(application, parentView, isCourseView)
		{
		}

		protected override bool CanShowView()
		{
			// This check can only narrow the base decision: it hides the view when ShowControls is
			// false and never forces it visible.
			bool canShow = base.CanShowView();
			if (!ShowControls())
				canShow = false;

			return canShow;
		}
	}
	#endregion

	#region CourseOrVariantViewBase
	public abstract class CourseOrVariantViewBase : CourseOrVariantViewBaseBase
	{
		/// <summary>
		/// Opened when a grid row is drilled into; it is built with true as the last argument,
		/// while the instance added to the navigation panel uses false.
		/// </summary>
		private AddModifyControlView modifyControlView;
		private DataLabel totalPoints;
		private Grid<CourseControl> grid;

		public CourseOrVariantViewBase(SiTiming application, View parentView, bool isCourseView)
			: base(application, parentView, isCourseView)
		{
			modifyControlView = new AddModifyControlView(application, this, isCourseView, true);
			AddToNavigationPanel(new AddModifyControlView(application, this, isCourseView, false));
		}

		protected void AddMiscMenuItems()
		{
			// Every secondary configuration view is built with the same course-or-variant flag as
			// this view.
			AddToNavigationPanel(new HideCourseControlView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new ScorePenaltyView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new ETACourseView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new LinearWithFreeOrderSectionsConfigView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new MultiDisciplineScoreConfigView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new LapConfigView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new MapCourseVariantView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new ExportMapView(this.Application, this, this.isCourseView));
			AddToNavigationPanel(new ExportGPXCourseView(this.Application, this, this.isCourseView));

		}

		protected override void DelayedBuild()
		{
			totalPoints = new DataLabel(this);
			// RefreshControls fills the eight columns by index 0 to 7, so the widths and titles
			// must keep this count and order; column 5 (Stage) is hidden when stages are unused.
			grid = new Grid<CourseControl>(this, 8);
			grid.setColumnWidths(new int[] { 50, 50, 50, 50, 300, 200, 200, 100 });
			grid.SetTitles(new string[] { "Number", "Published Number", "Published Code", "Points", "Control Type", "Stage", "Description", "Electronic Code(s)" });
			grid.DrillDownDelegate = EditControl;
		}

		protected override View.Action[] Actions
		{
			get
			{
				List<Action> tempList = new List<Action>(base.Actions);
				// Copy Variant is offered only when controls are shown and the course allows
				// variants.
				if (ShowControls() && DataTableCacheGet<Course>().VariantsAllowed)
					tempList.Add(new Action("Copy Variant", "Copy.gif", CopyVariant));

				return tempList.ToArray();
			}
		}

		private void CopyVariant()
		{
			// The copy runs in OnYes, only after the user confirms.
			Application.ShowQuestion("Copy this variant?", OnYes);
		}

		protected void RefreshControls()
		{
			// When controls don't apply, the grid and the points label are hidden and SetData is
			// not called, so the grid keeps its previous rows.
			if (!ShowControls())
			{
				totalPoints.Visible = false;
				grid.Visible = false;
				return;
			}

			int totalScorePoints = 0;
			CourseVariant courseVariant = GetCourseVariantOrOnlyVariant();

			grid.Visible = true;
			totalPoints.Visible = courseVariant.Course.ResultMethod == ResultMethod.Score;

			grid.setColumnHide(5, !courseVariant.Course.UseStages);
			// Two lists of control numbers are fetched once per refresh and used below for the
			// Interim and Latest labels.
			List<int> possibleInterim = new List<int>(courseVariant.Course.PossibleInterimResults(false));
			List<int> possibleLatestInterim = new List<int>(courseVariant.Course.PossibleInterimResults(true));

			List<Grid<CourseControl>.GridRow> gridDataList = new List<Grid<CourseControl>.GridRow>();
			foreach (CourseControl courseControl in courseVariant.Controls)
			{
				string[] gridData = new string[grid.getColumnCount()];
				gridData[0] = CourseControl.ConvertNumberForPresentation(courseControl.Number);
				if (courseControl.PublishedNumber.HasValue)
					gridData[1] = courseControl.PublishedNumber.Value.ToString();
				gridData[2] = courseControl.ControlMaster.PublishedCode;

				if (courseVariant.Course.ResultMethod == ResultMethod.Score)
				{
					// Points are summed only for score courses; otherwise column 3 stays null and
					// the total stays 0.
					int correctedPoints = courseControl.ScorePoints;
					totalScorePoints += correctedPoints;
					gridData[3] = correctedPoints.ToString();
				}

				// Collects the type text and every setting that applies; they are joined with ", "
				// into the Control Type column.
				List<string> strings = new List<string>();
				if (string.IsNullOrEmpty(courseControl.StageName))
				{
					strings.Add(courseControl.ControlType.ControlTypeToString() +
						(!string.IsNullOrEmpty(courseControl.ComplexScoringConfigRaw) ?
						" (Complex Scoring)" : string.Empty));
				}
				else
				{
					string a;
					// Example: a stage start whose ControlType has the FreeOrderLeg flag reads
					// "Stage Start (Free Order)"; without that flag it reads "Stage Start
					// (Linear)".
					if (courseControl.IsStageStart)
						a = "Stage Start (" + ((courseControl.ControlType & ControlType.FreeOrderLeg) > 0 ? "Free Order)" : "Linear)");
					else if (courseControl.IsStageFinish)
					{
						a = "Stage Finish";
						// Example: StageMaximumRuns 3 and StageRunsToCount 2 give "Stage Finish
						// (Best 2 from 3)"; with StageMaximumRuns at int.MaxValue the "from" part
						// is left out.
						if (courseControl.StageMaximumRuns > 1)
						{
							a += " (Best " + courseControl.StageRunsToCount;
							if (courseControl.StageMaximumRuns < int.MaxValue)
								a += " from " + courseControl.StageMaximumRuns;
							a += ")";
						}
					}
					else
						a = "Stage Intermediate";

					if ((courseControl.ControlType & ControlType.OptionalControl) > 0)
						a += " (Optional)";

					strings.Add(a);
				}

				if (courseControl.ExcludeFromTime != CourseControl.LegTimeExcluded.No)
				{
					string b = courseControl.ExcludeFromTime.ToString().FormatEnumName();
					if (courseControl.ExcludedLimit.HasValue)
						b += " (" + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.OverTime, courseControl.ExcludedLimit) + ")";
					strings.Add(b);
				}

				if (courseControl.ControlMaster.UseMinTimesOverride.HasValue)
					strings.Add(courseControl.ControlMaster.UseMinTimesOverride.Value ? "Use First Punch" : "Use Last Punch");

				if (courseControl.BlockPunchesBefore.HasValue)
					strings.Add("Block Punches Before: " + courseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.OverTime, courseControl.BlockPunchesBefore, false));

				if (courseControl.BlockPunchesAfter.HasValue)
					strings.Add("Block Punches After: " + courseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.OverTime, courseControl.BlockPunchesAfter, false));

				if (courseControl.MissedPenalty.HasValue)
					strings.Add("Penalty: " + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.OverTime, courseControl.MissedPenalty));

				if (courseControl.VisitedBonus.HasValue)
					strings.Add("Bonus: " + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.OverTime, courseControl.VisitedBonus));
				if (!string.IsNullOrEmpty(courseControl.Discipline))
					strings.Add(courseControl.Discipline);
				// Listed unless the precedence is exactly one entry of IdentificationTime; an
				// empty array is also listed, and short-circuiting keeps index 0 from being read.
				if (courseControl.TimePrecedence.Length != 1 || courseControl.TimePrecedence[0].Source != TimePrecedence.IdentificationTime)
					strings.Add(TimePrecedenceHelper.ToString(courseVariant.Course.Event, courseControl.TimePrecedence));
				if (courseControl.TimeLimitConfig != null)
				{
					string b = "Time Limit: ";
					if (courseControl.TimeLimitConfig.TimeLimitIsTimeOfDay)
						b += courseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.OverTime, courseControl.TimeLimitConfig.TimeLimit, false);
					else
						b += courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.OverTime, courseControl.TimeLimitConfig.TimeLimit);
					if (courseControl.TimeLimitConfig.CourseControlScorePenalty != null && courseControl.TimeLimitConfig.CourseControlScorePenalty.Length > 0)
						b += " (Penalties)";
					strings.Add(b);
				}
				if (courseControl.MinLegTime != null)
					strings.Add("Min: " + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.OverTime, courseControl.MinLegTime.Value));

				if (possibleInterim.Contains(courseControl.Number))
				{
					string b;
					// With stages the label is always "Cumulative" and the latest list is not
					// consulted.
					if (courseVariant.Course.UseStages)
						b = "Cumulative";
					else
					{
						b = "Interim";
						if (possibleLatestInterim.Contains(courseControl.Number))
							b += " Latest";
					}
					strings.Add(b);
				}
				if (courseControl.HideControlResults)
					strings.Add("Hide");
				if (courseControl.LiveEventUpdate)
					strings.Add("Msg");

				if (courseControl.ControlMaster.StopControl)
					strings.Add("Stop");

				// Activities are listed only when the event uses control linking, and empty
				// entries are skipped.
				if (courseVariant.Course.Event.GetActivityOption(ActivityOptions.ControlLinkingUsed))
				{
					foreach (string activity in courseControl.Activities)
					{
						if (!string.IsNullOrEmpty(activity))
						{
							strings.Add(activity);
						}
					}
				}

				if (courseControl.IdentifierControl)
					strings.Add("Identifier");

				gridData[4] = string.Join(", ", strings.ToArray());
				gridData[5] = courseControl.StageName;
				// A course-level description wins only if the naming model allows it and it is
				// non-empty; otherwise the control master's description is used.
				if (courseVariant.Course.Event.ControlNamingModel.AllowCourseControlDescription && !string.IsNullOrEmpty(courseControl.Description))
					gridData[6] = courseControl.Description;
				else
					gridData[6] = courseControl.ControlMaster.Description;
				gridData[7] = courseControl.ControlMaster.StationsToString();
				gridDataList.Add(new Grid<CourseControl>.GridRow(gridData, courseControl));
			}
			// The text is set even when the label is hidden for non-score courses.
			totalPoints.Text = "Total " + totalScorePoints + " points";
			grid.SetData(gridDataList.ToArray());
		}

		private void EditControl(CourseControl control)
		{
			// Caches the clicked control, with Application.RefreshCourseControl as its refresher,
			// before opening the shared modify view.
			DataTableCacheSet(control, Application.RefreshCourseControl);
			Application.OpenView(modifyControlView);
		}

		private void OnYes()
		{
			// All reads and writes run in one retried transaction; the delegates passed after it
			// are DataTableCacheRefresh, AfterVariantCopy and the exception logger.
			Application.Database.RunTransactionWithRetries(delegate(DataTransaction transaction)
			{
				CourseVariant oldVariant = GetCourseVariantOrOnlyVariant();

				// An unnamed sole variant is first saved as "1", so that it takes part in the
				// numbering below.
				if (oldVariant.Course.Variants.Length == 1 && string.IsNullOrEmpty(oldVariant.VariantName))
				{
					oldVariant.VariantName = "1";
					oldVariant.Save(transaction, false, false);
				}

				int maxNumber = 0;
				// The new name is one above the highest numeric variant name, and non-numeric
				// names are ignored; for example "1", "3" and "B" give "4".
				foreach (CourseVariant courseVariant in oldVariant.Course.Variants)
				{
					int variant;
					if (int.TryParse(courseVariant.VariantName, out variant))
						maxNumber = Math.Max(maxNumber, variant);
				}

				CourseVariant newVariant = new CourseVariant(oldVariant.Course, false);
				newVariant.VariantName = (maxNumber + 1).ToString();
				// Each control of the old variant is cloned onto the new one; SaveAndVariants then
				// saves the course with its variants in the same transaction.
				foreach (CourseControl courseControl in oldVariant.Controls)
				{
					CourseControl.Clone(newVariant, courseControl);
				}
				oldVariant.Course.SaveAndVariants(transaction);
			}, DataTableCacheRefresh, AfterVariantCopy, Application.LogException);
		}

		/// <summary>
		/// Hook for derived views, passed to the transaction call as the step after a copy.
		/// </summary>
		protected abstract void AfterVariantCopy();
	}
	#endregion
}
