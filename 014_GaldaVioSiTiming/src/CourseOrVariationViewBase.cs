/*
 * Shows the controls of one course variation in a grid and offers child views to add, modify, map
 * and export controls, all of which share the variation name held here. DelayedBuild creates the
 * grid and the points label that RefreshControls fills. AddMiscMenuItems must run before
 * SetVariationNameInternal, because it creates three of the views that method updates.
 * CopyVariation clones the current variation under a new numeric name inside a database
 * transaction, then calls the subclass's AfterVariationCopy. Editing a row opens the modify view
 * with the chosen control cached; that control is looked up again by ID when the data changes.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
public abstract class CourseOrVariationViewBase : View<SiTiming>
{
    /// <summary>
    /// Passed unchanged to every child view, and used by ShowControls to decide whether the grid
    /// and the copy action appear.
    /// </summary>
    private bool isCourseView;
    private AddModifyControlView modifyControlView;
    private AddModifyControlView addControlView;
	private MapCourseVariationView mapVariationView;
	private ExportMapView exportMapView;
	private ExportGPXCourseView exportGPXCourseView;
	private string variationName;
	private DataLabel totalPoints;
	private Grid<CourseControl> grid;

	/// <summary>
	/// Runs as the success callback of the copy transaction, so subclasses can reload their
	/// variation list.
	/// </summary>
	protected abstract void AfterVariationCopy();

	/// <summary>
	/// Variation views always show controls. A course view shows them only when the course has
	/// exactly one variation and either stages are off or stage control cannot be used. For
	/// example, a course with two variations gives false, so the grid is hidden and Copy Variation
	/// is not offered.
	/// </summary>
	public static bool ShowControls(Course course, bool isCourseView)
	{
		if (!isCourseView)
		{
			return true;
		}
		return (course.VariationNames.Length == 1 && (!course.UseStages || !StageControl.CanUseStageControl(course)));
	}

    public CourseOrVariationViewBase(SiTiming application, View parentView, bool isCourseView)
        : base(application, parentView)
    {
        this.isCourseView = isCourseView;

        // The modify view is not placed on the navigation panel; it is reached only through the
        // grid drill-down in EditControl.
        this.modifyControlView = new AddModifyControlView(application, this, this.isCourseView, true);
        this.AddToNavigationPanel(this.addControlView = new AddModifyControlView(application, this, this.isCourseView, false));
    }

	protected void AddMiscMenuItems()
	{
		this.AddToNavigationPanel(this.mapVariationView = new MapCourseVariationView(this.Application, this, this.isCourseView));
		this.AddToNavigationPanel(this.exportMapView = new ExportMapView(this.Application, this, this.isCourseView));
		this.AddToNavigationPanel(this.exportGPXCourseView = new ExportGPXCourseView(this.Application, this, this.isCourseView));
	}

    protected override void DelayedBuild()
    {
		this.totalPoints = new DataLabel(this);
		this.grid = new Grid<CourseControl>(this, 8);
		// The eight widths match the eight titles and the grid's column count of 8.
		// RefreshControls fills indices 0 to 7 and hides index 5 (Stage) when stages are unused.
		this.grid.setColumnWidths(new int[] { 50, 50, 50, 50, 300, 200, 200, 100 });
		this.grid.SetTitles("Number", "Published Number", "Published Code", "Points", "Control Type", "Stage", "Description", "Electronic Code(s)");
		this.grid.DrillDownDelegate = this.EditControl;
    }

    protected override Action[] Actions
    {
        get
        {
            List<Action> result = new List<Action>(base.Actions);
			Course course = this.DataTableCacheGet<Course>();

			// Copying is offered only when the grid is visible and the course permits variations.
			if (ShowControls(course, this.isCourseView) && course.VariationsAllowed)
			{
				result.Add(new Action("Copy Variation", "Copy.gif", this.CopyVariation));
			}
			
			return result.ToArray();
        }
    }

	private void CopyVariation()
	{
		this.Application.ShowQuestion("Copy this variation?", delegate
		{
			// The transaction runs only inside the confirmation callback. On success
			// AfterVariationCopy runs, and failures are passed to LogException.
			this.Application.Database.RunTransaction(
				transaction =>
				{
					Course course = this.DataTableCacheGet<Course>();
					CourseControl[] currentVariation = course.GetVariationByName(this.variationName);

					// Fix for scenario where the event was setup with CourseControlVariation and new code is released,
					// so we now use '1' when there is only one variation
					if (course.VariationNames.Length == 1 && string.IsNullOrEmpty(this.variationName))
					{
						CourseControl.SetVariationName(currentVariation, "1");
						this.variationName = "1";
					}

					// The new name is one more than the largest numeric variation name, and
					// non-numeric names are ignored. For example, "1", "3" and "A" give 3, so the
					// new name is "4". If no name is numeric, the result is "1".
					int maxVariation = 0;
					foreach (string v in course.VariationNames)
					{
						int i;
						if (int.TryParse(v, out i))
						{
							maxVariation = Math.Max(maxVariation, i);
						}
					}
					string newName = (maxVariation + 1).ToString();

					foreach (CourseControl c in currentVariation)
					{
						CourseControl.Clone(newName, c);
					}
					// Saves the course and every control, including the fresh clones, within the
					// same transaction.
					course.SaveAndAllControls(transaction);
				},
				this.AfterVariationCopy,
				this.Application.LogException);
		});
	}

	protected void RefreshControls()
	{
		Course course = this.DataTableCacheGet<Course>();
		// When the controls are hidden, both widgets are made invisible and no rows are built, so
		// the grid keeps its old data.
		if (!ShowControls(course, this.isCourseView))
		{
			this.totalPoints.Visible = false;
			this.grid.Visible = false;
			return;
		}
		this.grid.Visible = true;
		this.totalPoints.Visible = (course.ResultMethod == ResultMethod.RogainingPoints);

		this.grid.setColumnHide(5, !course.UseStages);
		// A control whose number is in the excluding set is labelled "Interim", with " Latest"
		// added when it is also in the including set. On stage courses it is labelled "Cumulative"
		// instead.
		var calculatedInterimAtExcludingControls = new List<int>(course.PossibleInterimResults(false));
		var calculatedInterimAtIncludingControls = new List<int>(course.PossibleInterimResults(true));

		var rows = new List<Grid<CourseControl>.GridRow>();
		int totalPointsForAll = 0;
		foreach (CourseControl c in course.GetVariationByName(this.variationName))
		{
			string[] rowCols = new string[this.grid.getColumnCount()];
			rowCols[0] = CourseControl.ConvertNumberForPresentation(c.Number);

			if (c.PublishedNumber != null)
			{
				rowCols[1] = c.PublishedNumber.Value.ToString();
			}

			rowCols[2] = c.ControlMaster.PublishedCode;

			// Points are shown and summed only for rogaining courses; other courses leave column 3
			// empty and the total at 0.
			if (course.ResultMethod == ResultMethod.RogainingPoints)
			{
				int points = c.ScorePoints;
				totalPointsForAll += points;
				rowCols[3] = points.ToString();
			}

			var controlDetailsOther = new List<string>();
			if (string.IsNullOrEmpty(c.StageName))
			{
				controlDetailsOther.Add(ControlTypeHelper.ControlTypeToString(c.ControlType) + (!string.IsNullOrEmpty(c.ComplexScoringConfigRaw) ? " (Complex Scoring)" : string.Empty));
			}
			else
			{
				string controlDet;
				if (c.IsStageStart)
				{
					// ControlType is a flag set, so the FreeOrder bit is tested with a mask.
					controlDet = "Stage Start (" + ((c.ControlType & ControlType.FreeOrder) > 0 ? "Free Order)" : "Linear)");
				}
				else if (c.IsStageFinish)
				{
					controlDet = "Stage Finish";
					// With StageMaximumRuns 3 and StageRunsToCount 2 the text reads "Stage Finish
					// (Best 2 from 3)". int.MaxValue means there is no limit, so " from ..." is
					// omitted, giving "(Best 2)".
					if (c.StageMaximumRuns > 1)
					{
						controlDet += " (Best " + c.StageRunsToCount.ToString();
						if (c.StageMaximumRuns < int.MaxValue)
						{
							controlDet += " from " + c.StageMaximumRuns.ToString();
						}
						controlDet += ")";
					}
				}
				else
				{
					controlDet = "Stage Intermediate";
				}

				if ((c.ControlType & ControlType.Optional) > 0)
				{
					controlDet += " (Optional)";
				}

				controlDetailsOther.Add(controlDet);
			}

			// BothOn is the unremarked case. Any other value is shown by its formatted enum name,
			// followed by the limit when one is set.
			if (c.ExcludeFromTime != CourseControl.LegTimeExcluded.BothOn)
			{
				string detail = CommonFunctions.FormatEnumName(c.ExcludeFromTime.ToString());
				if (c.ExcludedLimit != null)
				{
					detail += " (" + course.Event.CombinedEvent.FormatTimespanElapsed(c.ExcludedLimit) + ")";
				}
				controlDetailsOther.Add(detail);
			}

			if (c.ControlMaster.UseMinTimesOverride != null)
			{
				controlDetailsOther.Add(c.ControlMaster.UseMinTimesOverride.Value ? "Use First Punch" : "Use Last Punch");
			}

			if (c.MissedPenalty != null)
			{
				controlDetailsOther.Add("Penalty: " + course.Event.CombinedEvent.FormatTimespanElapsed(c.MissedPenalty));
			}

			if (c.VisitedBonus != null)
			{
				controlDetailsOther.Add("Bonus: " + course.Event.CombinedEvent.FormatTimespanElapsed(c.VisitedBonus));
			}

			if (!string.IsNullOrEmpty(c.Discipline))
			{
				controlDetailsOther.Add(c.Discipline);
			}

			if (c.MassStartTime != null)
			{
				controlDetailsOther.Add("Start: " + course.Event.FormatTimespanTimeOfDay(c.MassStartTime.Value, false, false));
			}

			if (c.CourseControlCheckingConfig != null && c.CourseControlCheckingConfig.CourseControlTimeLimit != null)
			{
				string display = "Time Limit: " + course.Event.CombinedEvent.FormatTimespanElapsed(TimeSpan.FromSeconds(c.CourseControlCheckingConfig.CourseControlTimeLimit.TimeLimitSeconds));
				if (c.CourseControlCheckingConfig.CourseControlTimeLimit.CourseControlScorePenalty != null && c.CourseControlCheckingConfig.CourseControlTimeLimit.CourseControlScorePenalty.Length > 0)
				{
					display += " (Penalties)";
				}
				controlDetailsOther.Add(display);
			}

			if (c.MinLegTime != null)
			{
				controlDetailsOther.Add("Min: " + course.Event.CombinedEvent.FormatTimespanElapsed(c.MinLegTime.Value));
			}

			if (calculatedInterimAtExcludingControls.Contains(c.Number))
			{
				string interimType;
				if (course.UseStages)
				{
					interimType = "Cumulative";
				}
				else
				{
					interimType = "Interim";

					if (calculatedInterimAtIncludingControls.Contains(c.Number))
					{
						interimType += " Latest";
					}
				}

				controlDetailsOther.Add(interimType);
			}

			if (c.HideControlResults)
			{
				controlDetailsOther.Add("Hide");
			}

			if (c.LiveEventUpdate)
			{
				controlDetailsOther.Add("Msg");
			}

			if (c.ControlMaster.StopControl)
			{
				controlDetailsOther.Add("Stop");
			}

			foreach (string activity in c.Activities)
			{
				if (!string.IsNullOrEmpty(activity))
				{
					controlDetailsOther.Add(activity);
				}
			}

			// Every collected detail is joined with ", " into the single Control Type column.
			rowCols[4] = string.Join(", ", controlDetailsOther.ToArray());

			rowCols[5] = c.StageName;

			// The per-course description wins only when the naming model allows it and it is
			// non-empty; otherwise the control master's description is used.
			if (course.Event.ControlNamingModel.AllowCourseControlDescription && !string.IsNullOrEmpty(c.Description))
			{
				rowCols[6] = c.Description;
			}
			else
			{
				rowCols[6] = c.ControlMaster.Description;
			}
			
			rowCols[7] = c.ControlMaster.StationsToString();

			rows.Add(new Grid<CourseControl>.GridRow(rowCols, c));
		}

		this.totalPoints.Text = "Total " + totalPointsForAll.ToString() + " points";
		this.grid.SetData(rows.ToArray());
	}

	private void EditControl(CourseControl control)
	{
		// Registers RefreshCourseControl so the cached control is re-resolved from current data
		// before and while the modify view uses it.
		this.DataTableCacheSet(control, this.RefreshCourseControl);
		this.Application.OpenView(this.modifyControlView);
	}

	/// <summary>
	/// Returns the control with the same ID from the current variation. It returns null when no
	/// control was cached, there is no course or variation list, or the ID is no longer present.
	/// </summary>
	private CourseControl RefreshCourseControl(View view, CourseControl existing)
	{
		if (existing == null)
		{
			return null;
		}

		Course course = this.DataTableCacheGet<Course>();
		if (course == null)
		{
			return null;
		}

		CourseControl[] list = course.GetVariationByName(this.variationName);
		if (list == null)
		{
			return null;
		}

		foreach (CourseControl c in list)
		{
			if (c.ID == existing.ID)
			{
				return c;
			}
		}

		return null;
	}

	protected void SetVariationNameInternal(string variationName)
	{
		// AddMiscMenuItems must already have run, since the map and export views set below are
		// created there.
		this.variationName = variationName;
		this.modifyControlView.VariationName = variationName;
		this.addControlView.VariationName = variationName;
		this.mapVariationView.VariationName = variationName;
		this.exportMapView.VariationName = variationName;
		this.exportGPXCourseView.VariationName = variationName;
	}
}
}
