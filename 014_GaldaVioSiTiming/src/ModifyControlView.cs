/*
 * Loads an existing course control into the shared control form, then saves changes to it or
 * deletes it. Numbers 1–999 are treated as ordinary course numbers. ChangedNumber only reports a
 * renumbering inside that range, and Delete cascades later numbers in the variant. Delete reads
 * alsoDeleteControlMaster, which only DeleteQuestions resets and sets through its question's
 * answer, so the questions must run first for the control master to go. Save and Delete both
 * recalculate and close the view afterwards.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ModifyControlView : AddModifyControlViewBase<DataTableCacheGetCourseControl>, ISaveView, IDeleteView
	{
		bool alsoDeleteControlMaster;

		public ModifyControlView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		public override string GetName()
		{
			return "Modify Course Control";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			CourseControl courseControl = DataTableCacheGet.CourseControl;

			_objNumber.Value = CourseControl.ConvertNumberForPresentation(courseControl.Number);

			RefreshControlTypes();
			controlMaster.ShowControlMaster(
				courseControl.ControlMaster.PublishedCode,
				courseControl.ControlMaster.Description,
				courseControl.ControlMaster.ShortDescription,
				courseControl.ControlMaster.StationsConfig);

			controlType.Value = courseControl.ControlType;
			publishedNumber.Value = courseControl.PublishedNumber;
			overrideDescription.Value = courseControl.Description;
			exclude.Value = courseControl.ExcludeFromTime;
			excludedLimit.Value = courseControl.ExcludedLimit;
			scorePoints.Value = courseControl.ScorePoints;
			missedPenalty.Value = courseControl.MissedPenalty;
			visitedBonus.Value = courseControl.VisitedBonus;
			discipline.Value = courseControl.Discipline;
			activities.Value = courseControl.Activities;
			liveUpdates.Value = courseControl.LiveEventUpdate;
			minLegTime.Value = courseControl.MinLegTime;
			// Stage fields are loaded only for staged courses. Run counts are loaded only when a
			// MultiRunConfig exists; otherwise those fields keep their earlier values.
			if (courseControl.CourseVariant.Course.UseStages)
			{
				stageName.Value = courseControl.StageName;
				sectorName.Value = courseControl.StageConfig.SectorName;
				if (courseControl.MultiRunConfig != null)
				{
					stageRunsToCount.Value = courseControl.MultiRunConfig.RunsToCount;
					stageMaximumRuns.Value = courseControl.MultiRunConfig.MaximumRuns;
				}
			}
			numberToPunch.Value = courseControl.NumberToPunch;
			identifierControl.Value = courseControl.IdentifierControl;
			blockPunchesBefore.Value = courseControl.BlockPunchesBefore;
			blockPunchesAfter.Value = courseControl.BlockPunchesAfter;

			timePrecedenceEditor.Value = courseControl.TimePrecedence;

			scorePenaltyEditor.Display(courseControl);

			complexScoringConfig.Value = courseControl.ComplexScoringConfigRaw;

			ConfigureControls();
		}

		protected override bool IsDuplicateCourseControl(CourseControl duplicateFound)
		{
			// A match counts as a duplicate only if it is a different control, so re-saving this
			// control under its own number is not flagged.
			return DataTableCacheGet.CourseControl != duplicateFound;
		}

		protected override bool ChangedNumber
		{
			get
			{
				CourseControl courseControl = DataTableCacheGet.CourseControl;

				// Example: control 5 changed to 7 gives true. A stored number outside 1–999, such
				// as the start's 0, always gives false.
				return courseControl.Number != CourseControl.ConvertNumberFromPresentation(_objNumber.Value).Value
					&& courseControl.Number > 0 && courseControl.Number < 1000;
			}
		}

		public void Save()
		{
			RunTransactionShowError(
				delegate(DataTransaction transaction)
				{
					UpdateCourseControl(transaction, CascadeDuplicate, DataTableCacheGet.CourseControl);
				},
				delegate
				{
					Recalc(Application.CloseView);
				});
		}

		public override MultipleQuestion[] DeleteQuestions
		{
			get
			{
				List<MultipleQuestion> ret = new List<MultipleQuestion>(base.DeleteQuestions);
				// Reset on each read so an answer from an earlier delete prompt does not carry
				// over.
				alsoDeleteControlMaster = false;

				CourseControl courseControl = DataTableCacheGet.CourseControl;

				// If control master is not used anywhere, ask if we should also
				// delete it.
				Course[] coursesWithControl = Course.GetCoursesWithControl(courseControl.ControlMaster);
				// The control master appears in exactly one course. Counting its uses across that
				// course's variants tells whether this course control is its only user.
				if (coursesWithControl.Length == 1)
				{
					int numUsed = 0;
					foreach (CourseVariant courseVariant in coursesWithControl[0].Variants)
						foreach (CourseControl cc in courseVariant.Controls)
							if (cc.ControlMaster == courseControl.ControlMaster)
								numUsed++;

					if (numUsed == 1)
						ret.Add(new MultipleQuestion(
							"This control master is no longer used by any course. Do you want to delete it?",
							false,
							delegate { alsoDeleteControlMaster = true; },
							null));
				}

				return ret.ToArray();
			}
		}

		public void Delete()
		{
			RunTransactionShowError(
				delegate(DataTransaction transaction)
				{
					CourseControl courseControl = DataTableCacheGet.CourseControl;

					courseControl.Delete(transaction, false);

					// Example: deleting control 4 passes 5 as the first number and -1 as the
					// change, with the deleted control's ID as the last argument.
					if (courseControl.Number > 0 && courseControl.Number < 1000)
						CourseControl.CascadeControlNumbers(
							transaction,
							courseControl.CourseVariant,
							courseControl.Number + 1,
							-1,
							courseControl.ID);

					if (alsoDeleteControlMaster)
						courseControl.ControlMaster.DeleteAndCheckStopControl(transaction);
				},
				delegate
				{
					Recalc(Application.CloseView);
				});
		}
	}
}
