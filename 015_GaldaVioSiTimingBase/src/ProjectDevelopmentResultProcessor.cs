/*
 * Scores project development on a course whose complex scoring config has project development
 * settings, following one project at a time. The first compulsory control punched selects the
 * current project; compulsory controls of other projects are noted as incorrect, and each distinct
 * compulsory control of the current project is counted. Value controls add to a running value
 * unless the same control was the previous punch for the entry or for any of its competitors. At a
 * complete control, the counts and value are checked against the project, and a score from the
 * points bands selects the matching time bonuses. The project state is then reset whatever the
 * outcome, and ExportColumns writes the stored bonuses per project.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// Never invalidates a split; every rule is reported as a note and affects only whether
            /// bonuses are stored.
            /// </summary>
            private class ProjectDevelopmentResultProcessor : ResultProcessorBase
            {
                public ProjectDevelopmentResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {

                }
                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings != null; }
                }
                private PointsBandControlResultComponent pointsBandComponent;
                private TimeControlResultComponent timeControlResultComponent;
                private Dictionary<String, ComplexScoringConfig.ProjectDevelopmentProject> projectsByName;
                /// <summary>
                /// One slot per project name, null until the project completes; any non-null total,
                /// even one with no matching bonus, marks the project complete.
                /// </summary>
                private Dictionary<String, ResultDetailTotal> projectBonuses;
                private ComplexScoringConfig.ProjectDevelopmentProject currentProject;
                private List<CourseControl> compulsoryControlsVisitedThisProject;
                /// <summary>
                /// Value collected before any compulsory control still counts toward the next
                /// project, since only a complete control resets it.
                /// </summary>
                private Int32 valueObtainedThisProject;
                /// <summary>
                /// Must run before ProcessPunch; a project name listed twice in the settings makes
                /// Add throw.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.pointsBandComponent = new PointsBandControlResultComponent();
                    this.timeControlResultComponent = new TimeControlResultComponent();
                    this.projectsByName = new Dictionary<string, ComplexScoringConfig.ProjectDevelopmentProject>();
                    this.projectBonuses = new Dictionary<string, ResultDetailTotal>();
                    this.currentProject = null;
                    this.compulsoryControlsVisitedThisProject = new List<CourseControl>();
                    this.valueObtainedThisProject = 0;
                    this.controlLastVisitedEntry = null;
                    this.controlLastVisitedComp = new Dictionary<PunchCompetitor, CourseControl>();
                    foreach (PunchCompetitor pc in Result.PunchCompetitors)
                    {
                        this.controlLastVisitedComp.Add(pc, null);
                    }
                    foreach (ComplexScoringConfig.ProjectDevelopmentProject pdp in Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.ProjectDevelopmentProject)
                    {
                        this.projectsByName.Add(pdp.ProjectName, pdp);
                        this.projectBonuses.Add(pdp.ProjectName, null);
                    }
                }
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
                /// <summary>
                /// The control of the previous split for the entry and for each competitor, updated
                /// for every split, including invalid ones.
                /// </summary>
                private CourseControl controlLastVisitedEntry;
                private Dictionary<PunchCompetitor, CourseControl> controlLastVisitedComp;
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.ProjectDevelopmentCompulsoryControl != null)
                        {
                            if (this.currentProject == null)
                            {
                                // The first compulsory control punched after a reset chooses the
                                // project; a project name missing from the settings throws
                                // KeyNotFoundException.
                                this.currentProject = this.projectsByName[split.CourseControl.ComplexScoringConfig.ProjectDevelopmentCompulsoryControl.ProjectName];
                            }
                            if (this.currentProject != this.projectsByName[split.CourseControl.ComplexScoringConfig.ProjectDevelopmentCompulsoryControl.ProjectName])
                            {
                                split.AddNote("Incorrect " + this.Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.ProjectName);
                            }
                            else
                            {
                                // Compulsory visits are counted per distinct control, so a repeat
                                // only adds a note.
                                if (this.compulsoryControlsVisitedThisProject.Contains(split.CourseControl))
                                {
                                    split.AddNote("Already visited");
                                }
                                else
                                {
                                    this.compulsoryControlsVisitedThisProject.Add(split.CourseControl);
                                }
                            }
                        }
                        if (split.CourseControl.ComplexScoringConfig.ProjectDevelopmentValueControl != null)
                        {
                            // Example: A punches V1, B punches X, then A punches V1 again. The
                            // entry's last control is X, but A's is V1, so the second V1 is a
                            // consecutive visit and adds no value.
                            Boolean recentVisit = false;
                            if (this.controlLastVisitedEntry != null && this.controlLastVisitedEntry == split.CourseControl)
                            {
                                recentVisit = true;
                            }
                            else
                            {
                                foreach (PunchCompetitor pc in split.PunchCompetitors)
                                {
                                    if (this.controlLastVisitedComp[pc] != null && this.controlLastVisitedComp[pc] == split.CourseControl)
                                    {
                                        recentVisit = true;
                                        break;
                                    }
                                }
                            }
                            if (recentVisit)
                            {
                                split.AddNote("Consecutive visit");
                            }
                            else
                            {
                                this.valueObtainedThisProject += split.CourseControl.ComplexScoringConfig.ProjectDevelopmentValueControl.Value;
                                split.AddNote("Cumulative " + this.Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.ValueName + ": " + this.valueObtainedThisProject.ToString());
                            }
                        }
                        if (split.CourseControl.ComplexScoringConfig.ProjectDevelopmentCompleteControl != null)
                        {
                            // The checks run in order and only the first failing one is noted; any
                            // outcome resets the project below.
                            if (this.currentProject == null)
                            {
                                split.AddNote("No " + this.Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.ProjectName);
                            }
                            else if (this.projectBonuses[this.currentProject.ProjectName] != null)
                            {
                                split.AddNote("Already complete");
                            }
                            else if (this.compulsoryControlsVisitedThisProject.Count < this.currentProject.CompulsoryControlsNumber)
                            {
                                split.AddNote("Not visited all");
                            }
                            else if (this.valueObtainedThisProject < this.currentProject.ValueRequired)
                            {
                                split.AddNote("Not enough " + this.Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.ValueName);
                            }
                            else
                            {
                                // The score stays 0 without a punch time, so only bonuses worth 0
                                // points then apply.
                                decimal score = 0;
                                if (split.PunchTime() != null)
                                {
                                    score = this.pointsBandComponent.PointsValue(this.Result, split.PunchTime().Value, this.Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.PointsBandControls, this.Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.PointsSetNumberForProjectValues);
                                }
                                split.AddNote(currentProject.ProjectName + " - " + score.ToString() + " " + this.Result.CourseVariant.Course.ComplexScoringConfig.ProjectDevelopmentSettings.ScoreName);
                                List<ResultDetail> timeControlResults = new List<ResultDetail>();
                                foreach (ComplexScoringConfig.ProjectDevelopmentProjectBonus pdpb in currentProject.ProjectDevelopmentProjectBonus)
                                {
                                    // Exact decimal match: every bonus whose Points equal the
                                    // score adds its time control result. With no match, the
                                    // stored total is empty but still marks the project complete.
                                    if (pdpb.Points == score)
                                    {
                                        timeControlResults.Add(this.timeControlResultComponent.ProcessPunch(split, null, pdpb.TimeControl));
                                    }
                                }
                                this.projectBonuses[currentProject.ProjectName] = new ResultDetailTotal(Result, timeControlResults.ToArray());
                            }
                            // Reset after success and after every failure, so a failed attempt
                            // loses its value and compulsory visits, and the next compulsory
                            // control picks a project again.
                            this.currentProject = null;
                            this.compulsoryControlsVisitedThisProject.Clear();
                            this.valueObtainedThisProject = 0;
                        }
                    }
                    // This runs outside the validity check, so invalid punches also break a run of
                    // consecutive visits.
                    this.controlLastVisitedEntry = split.CourseControl;
                    foreach (PunchCompetitor pc in split.PunchCompetitors)
                    {
                        this.controlLastVisitedComp[pc] = split.CourseControl;
                    }
                }
                /// <summary>
                /// Adds one set of columns per project name, built from the stored total, which is
                /// null for a project not completed.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> ecs = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    foreach (String key in this.projectBonuses.Keys)
                    {
                        ecs.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, this.projectBonuses[key], key, false));
                    }
                    return ecs.ToArray();
                }
            }
        }
    }
}
