/*
 * Builds and fills a grid of the controls on one course variant, plus a points-total label that is
 * shown only for courses scored by points. The owning view must call DelayedBuild before ShowData,
 * because ShowData writes into the grid and label that DelayedBuild creates. ShowData turns each
 * CourseControl into eight text fields and folds many optional settings into one comma-separated
 * "Control Type" column. It ends with Configure, which also runs whenever Visible is set. Drilling
 * down on a row pairs the chosen control with the view and opens a single shared
 * ModifyControlView.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    public class CourseControlsControl
    {
        /// <summary>
        /// Owning view: it is the parent for the grid and label, and it supplies the Application
        /// used to open the edit view.
        /// </summary>
        private View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant> view;
        /// <summary>
        /// Starts true; Configure combines it with showPoints to decide what is shown.
        /// </summary>
        private bool visible = true;
        /// <summary>
        /// Set on each ShowData call from the course's result method, so the label follows the most
        /// recently shown variant.
        /// </summary>
        private bool showPoints;
        /// <summary>
        /// Created once here and reused for every row edited.
        /// </summary>
        private ModifyControlView modifyControlView;

        private DataLabel totalPoints;
        private Grid<CourseControl> grid;

        public CourseControlsControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant> view)
        {
            this.view = view;
            modifyControlView = new ModifyControlView(view.Application, view);
        }

        public void DelayedBuild()
        {
            totalPoints = new DataLabel(view);

            // Eight columns; indexes 0 to 7 match the titles below and the fields array built in
            // ShowData.
            grid = new Grid<CourseControl>(view, 8);
            grid.setColumnWidths(new int[] { 50, 50, 50, 50, 300, 200, 200, 100 });
            grid.SetTitles(new string[] { "Number", "Published Number", "Published Code", "Points", "Control Type", "Stage", "Description", "Electronic Code(s)" });
            grid.DrillDownDelegate = this.EditControl;
        }

        public void ShowData(CourseVariant courseVariant)
        {
            // Stored so that Configure, run at the end of this method, can hide the total label
            // for courses not scored by points.
            this.showPoints = courseVariant.Course.ResultMethod == ResultMethod.Points;
            // Column 5 is Stage, hidden when the course does not use stages.
            grid.setColumnHide(5, !courseVariant.Course.UseStages);
            // Fetched once before the loop; these two arrays decide the "Interim" and "Interim
            // Latest" tags further down.
            ControlMasterInterimResultVisit[] controlMasterInterimResultVisits = courseVariant.Course.ControlMasterInterimResultVisits(false);
            ControlMasterInterimResultVisit[] controlMasterInterimResultVisitsLatest = courseVariant.Course.ControlMasterInterimResultVisits(true);
            List<Grid<CourseControl>.GridRow> rows = new List<Grid<CourseControl>.GridRow>();
            // Added to only when the course is scored by points, so otherwise the label reads
            // "Total 0 points" while hidden.
            int totalPointsNum = 0;
            foreach (CourseControl control in courseVariant.Controls)
            {
                // Fields that no branch sets stay null, for example Published Number when the
                // control has none.
                string[] fields = new string[grid.getColumnCount()];
                fields[0] = CourseControl.ConvertNumberForPresentation(control.Number);
                if (control.PublishedNumber != null)
                {
                    fields[1] = control.PublishedNumber.Value.ToString();
                }

                fields[2] = control.ControlMaster.PublishedCode;

                if (courseVariant.Course.ResultMethod == ResultMethod.Points)
                {
                    int points = control.ScorePoints;
                    totalPointsNum += points;
                    fields[3] = points.ToString();
                }

                List<string> extra = new List<string>();
                // A control with no stage name shows its control type, plus " (Complex Scoring)"
                // when raw complex-scoring config is present; a staged control shows its stage
                // role instead.
                if (string.IsNullOrEmpty(control.StageName))
                {
                    extra.Add(ControlTypeHelper.ControlTypeToString(control.ControlType) + (!string.IsNullOrEmpty(control.ComplexScoringConfigRaw) ? " (Complex Scoring)" : string.Empty));
                }
                else
                {
                    string stageType;
                    if (control.IsStageStart)
                    {
                        // Flag test on the ControlType bits: any FreeOrder bit gives "Free
                        // Order)", otherwise "Linear)".
                        stageType = "Stage Start (" + ((control.ControlType & ControlType.FreeOrder) > 0 ? "Free Order)" : "Linear)");
                    }
                    else if (control.IsStageFinish)
                    {
                        stageType = "Stage Finish";
                        // With StageMaximumRuns 3 and StageRunsToCount 2 this gives "Stage Finish
                        // (Best 2 from 3)". When StageMaximumRuns equals int.MaxValue the "from"
                        // part is left out, giving "(Best 2)".
                        if (control.StageMaximumRuns > 1)
                        {
                            stageType += " (Best " + control.StageRunsToCount.ToString();
                            if (control.StageMaximumRuns < int.MaxValue)
                            {
                                stageType += " from " + control.StageMaximumRuns.ToString();
                            }
                            stageType += ")";
                        }
                    }
                    else
                    {
                        stageType = "Stage Intermediate";
                    }

                    if ((control.ControlType & ControlType.Optional) > 0)
                    {
                        stageType += " (Optional)";
                    }

                    extra.Add(stageType);
                }

                // The enum value's name goes through FormatEnumName, and the limit is appended in
                // brackets when present.
                if (control.ExcludeFromTime != CourseControl.LegTimeExcluded.No)
                {
                    string str = CommonFunctions.FormatEnumName(control.ExcludeFromTime.ToString());
                    if (control.ExcludedLimit != null)
                    {
                        str += " (" + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, control.ExcludedLimit) + ")";
                    }
                    extra.Add(str);
                }

                // Nullable flag: true adds "Use First Punch", false adds "Use Last Punch", null
                // adds nothing.
                if (control.ControlMaster.UseMinTimesOverride != null)
                {
                    extra.Add(control.ControlMaster.UseMinTimesOverride.Value ? "Use First Punch" : "Use Last Punch");
                }

                if (control.BlockPunchesBefore != null)
                {
                    extra.Add("Block Punches Before: " + courseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, control.BlockPunchesBefore, false));
                }

                if (control.BlockPunchesAfter != null)
                {
                    extra.Add("Block Punches After: " + courseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, control.BlockPunchesAfter, false));
                }

                if (control.MissedPenalty != null)
                {
                    extra.Add("Penalty: " + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, control.MissedPenalty));
                }

                if (control.VisitedBonus != null)
                {
                    extra.Add("Bonus: " + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, control.VisitedBonus));
                }

                if (!string.IsNullOrEmpty(control.Discipline))
                {
                    extra.Add(control.Discipline);
                }

                // Described only when the precedence is not exactly one Punching entry. An empty
                // array fails the Length test first, so the [0] index is never read.
                if (control.TimePrecedence.Length != 1 || control.TimePrecedence[0].Source != TimePrecedence.Punching)
                {
                    extra.Add(TimePrecedenceHelper.ToString(courseVariant.Course.Event, control.TimePrecedence));
                }

                if (control.TimeLimitConfig != null)
                {
                    string limitStr = "Time Limit: ";
                    // A time-of-day limit and an elapsed limit are formatted by different
                    // formatters.
                    if (control.TimeLimitConfig.TimeLimitIsTimeOfDay)
                    {
                        limitStr += courseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, control.TimeLimitConfig.TimeLimit, false);
                    }
                    else
                    {
                        limitStr += courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, control.TimeLimitConfig.TimeLimit);
                    }
                    // " (Penalties)" needs a non-null, non-empty penalty array.
                    if (control.TimeLimitConfig.CourseControlScorePenalty != null && control.TimeLimitConfig.CourseControlScorePenalty.Length > 0)
                    {
                        limitStr += " (Penalties)";
                    }
                    extra.Add(limitStr);
                }

                if (control.MinLegTime != null)
                {
                    extra.Add("Min: " + courseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, control.MinLegTime));
                }

                // Staged courses tag "Cumulative" only on stage finishes that have cumulative
                // interim settings. Other courses tag the control when its interim visit is in the
                // first array, adding " Latest" when it is also in the second.
                if (courseVariant.Course.UseStages)
                {
                    if (control.IsStageFinish && courseVariant.Course.InterimResultSettingsForStageCumulative(control.StageName) != null)
                    {
                        extra.Add("Cumulative");
                    }
                }
                else
                {
                    // Matching uses == on the elements of the arrays fetched before the loop.
                    if (control.ControlMasterInterimResultVisit != null && Array.Exists(controlMasterInterimResultVisits, delegate(ControlMasterInterimResultVisit findInterim) { return findInterim == control.ControlMasterInterimResultVisit; }))
                    {
                        string interim = "Interim";
                        if (Array.Exists(controlMasterInterimResultVisitsLatest, delegate(ControlMasterInterimResultVisit findInterim) { return findInterim == control.ControlMasterInterimResultVisit; }))
                        {
                            interim += " Latest";
                        }
                        extra.Add(interim);
                    }
                }

                if (control.HideControlResults)
                {
                    extra.Add("Hide");
                }

                if (control.LiveEventUpdate)
                {
                    extra.Add("Msg");
                }

                if (control.ControlMaster.StopControl)
                {
                    extra.Add("Stop");
                }

                // Activity names are listed only when the event enables activity reporting, and
                // empty names are skipped.
                if (courseVariant.Course.Event.GetActivityOption(ActivityOptions.UseActivityReporting))
                {
                    foreach (string activity in control.Activities)
                    {
                        if (!string.IsNullOrEmpty(activity))
                        {
                            extra.Add(activity);
                        }
                    }
                }

                if (control.IdentifierControl)
                {
                    extra.Add("Identifier");
                }

                // Joined in the order added above, for example "Stage Finish (Best 2 from 3),
                // Hide, Stop".
                fields[4] = string.Join(", ", extra.ToArray());
                fields[5] = control.StageName;
                // The course-level description wins only when the naming model allows it and it is
                // non-empty; otherwise the control master's description is used.
                if (courseVariant.Course.Event.ControlNamingModel.AllowCourseControlDescription && !string.IsNullOrEmpty(control.Description))
                {
                    fields[6] = control.Description;
                }
                else
                {
                    fields[6] = control.ControlMaster.Description;
                }
                fields[7] = control.ControlMaster.StationsToString();

                rows.Add(new Grid<CourseControl>.GridRow(fields, control));
            }

            totalPoints.Text = "Total " + totalPointsNum.ToString() + " points";
            // All rows are handed over in one call after the loop.
            grid.SetData(rows.ToArray());
            Configure();
        }

        /// <summary>
        /// Write-only; reapplies visibility at once.
        /// </summary>
        public bool Visible
        {
            set
            {
                this.visible = value;
                Configure();
            }
        }

        private void Configure()
        {
            // The total shows only when the control is visible and the last shown course is scored
            // by points.
            this.totalPoints.Visible = this.visible && this.showPoints;
            this.grid.Visible = this.visible;
        }

        private void EditControl(CourseControl control)
        {
            // The new object is not stored; it is created just before the edit view opens, pairing
            // this view with the chosen control.
            new DataTableCacheSetCourseControl(this.view, control);
            this.view.Application.OpenView(modifyControlView);
        }
    }
}
