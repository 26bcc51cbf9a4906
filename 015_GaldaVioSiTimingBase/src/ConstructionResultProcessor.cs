/*
 * Scores construction projects on a course whose complex scoring config has construction settings.
 * InitaliseStorage sets up an economic factor and an empty current-project slot for each area, and
 * an empty completed slot for each project named on any control. For each valid split,
 * ProcessPunch starts or restarts the area's project at a project control and passes construction
 * controls to that area's ConstructionProjectTracker. At an award control it grants a one-time
 * bonus once any project is complete. A tracker records the control types punched for its project;
 * when the required groups are met, it computes a bonus from the economic factor's points bands,
 * stores itself as completed and frees its area. ExportColumns writes each project's bonus minutes
 * and the award.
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
            private partial class ConstructionResultProcessor : ResultProcessorBase
            {
                public ConstructionResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {

                }
                /// <summary>
                /// True only when construction settings exist; InitaliseStorage and the tracker
                /// read those settings without a null check.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.ConstructionSettings != null; }
                }
                /// <summary>
                /// Turns a punch time and a set of points band controls into a points value for a
                /// completed project's bonus. It is created once with the processor and is not
                /// replaced by InitaliseStorage.
                /// </summary>
                private PointsBandControlResultComponent pointsBandComponent = new PointsBandControlResultComponent();
                /// <summary>
                /// Resets all per-entry state; the award flag and award bonus return to none, so
                /// each entry can earn the award at most once.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.economicFactors = new Dictionary<string, ComplexScoringConfig.ConstructionEconomicFactor>();
                    this.currentProjects = new Dictionary<string, ConstructionProjectTracker>();
                    this.completedProjects = new Dictionary<string, ConstructionProjectTracker>();
                    this.awardAwarded = false;
                    this.awardBonus = TimeSpan.Zero;
                    // Keyed by area. An area listed twice makes Dictionary.Add throw, and every
                    // project or construction control area must be listed here, or the lookups in
                    // ProcessPunch throw KeyNotFoundException.
                    foreach (ComplexScoringConfig.ConstructionEconomicFactor cef in Result.CourseVariant.Course.ComplexScoringConfig.ConstructionSettings.ConstructionEconomicFactor)
                    {
                        this.economicFactors.Add(cef.Area, cef);
                        this.currentProjects.Add(cef.Area, null);
                    }
                    // A null value marks a project not yet completed; two controls naming the same
                    // project make Add throw.
                    foreach (CourseControl cc in Result.CourseVariant.Controls)
                    {
                        if (cc.ComplexScoringConfig.ConstructionProject != null)
                        {
                            this.completedProjects.Add(cc.ComplexScoringConfig.ConstructionProject.Name, null);
                        }
                    }
                }
                /// <summary>
                /// Construction never invalidates a split; rule breaches are only recorded as
                /// notes.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }
                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid splits change no construction state.
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.ConstructionProject != null)
                        {
                            // Punching a completed project's control only adds a note and does not
                            // reopen the project.
                            if (this.completedProjects[split.CourseControl.ComplexScoringConfig.ConstructionProject.Name] != null)
                            {
                                split.AddNote("Already complete");
                            }
                            else
                            {
                                String area = split.CourseControl.ComplexScoringConfig.ConstructionProject.Area;
                                // A project control replaces the area's tracker, so only one
                                // project per area is in progress and any types collected for the
                                // earlier tracker in that area are lost.
                                if (this.currentProjects[area] != null)
                                {
                                    split.AddNote("Restart: " + area);
                                }
                                else
                                {
                                    split.AddNote("Start: " + area);
                                }
                                this.currentProjects[area] = new ConstructionProjectTracker(this, split.CourseControl.ComplexScoringConfig.ConstructionProject);
                            }
                        }
                        // This is checked after the project step, so a control that both starts a
                        // project and is a construction control of the same area feeds the new
                        // tracker.
                        if (split.CourseControl.ComplexScoringConfig.ConstructionControl != null)
                        {
                            String area = split.CourseControl.ComplexScoringConfig.ConstructionControl.Area;
                            if (this.currentProjects[area] != null)
                            {
                                this.currentProjects[area].CheckAndAddControl(split, split.CourseControl.ComplexScoringConfig.ConstructionControl.ConstructionControlType);
                            }
                            else
                            {
                                split.AddNote("No project in " + split.CourseControl.ComplexScoringConfig.ConstructionControl.Area);
                            }
                        }
                        // The award is granted at most once per entry and only after some project
                        // has completed; its bonus is the award control's own time, not a value
                        // derived from projects.
                        if (split.CourseControl.ComplexScoringConfig.ConstructionAward != null)
                        {
                            if (!this.awardAwarded)
                            {
                                Boolean award = false;
                                foreach (ConstructionProjectTracker cpt in this.completedProjects.Values)
                                {
                                    if (cpt != null)
                                    {
                                        award = true;
                                        break;
                                    }
                                }
                                if (award)
                                {
                                    this.awardAwarded = true;
                                    this.awardBonus = split.CourseControl.ComplexScoringConfig.ConstructionAward.TimeControl.Time;
                                    new ResultDetail(split, null).AddBonusTime(this.awardBonus);
                                }
                                else
                                {
                                    split.AddNote("No complete project");
                                }
                            }
                            else
                            {
                                split.AddNote("Already awarded");
                            }
                        }
                    }
                }
                /// <summary>
                /// Adds one column per project name, holding the minutes of its bonus or 0 when the
                /// project is not completed, then a final Award column.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> ecs = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    foreach (String key in this.completedProjects.Keys)
                    {
                        ecs.Add(new ExportColumnString(entry, this.completedProjects[key] != null ? this.completedProjects[key].bonusAwarded.Minutes.ToString() : "0", key));
                    }
                    ecs.Add(new ExportColumnString(entry, this.awardAwarded ? this.awardBonus.Minutes.ToString() : "0", "Award"));
                    return ecs.ToArray();
                }
                /// <summary>
                /// Tracks one in-progress project: the construction control types recorded for it
                /// and, once complete, the bonus it earned. It reads and writes its processor's
                /// dictionaries directly.
                /// </summary>
                private class ConstructionProjectTracker
                {
                    /// <summary>
                    /// Public so ExportColumns can read it; it stays zero if the project completes
                    /// with no punch time.
                    /// </summary>
                    public TimeSpan bonusAwarded = TimeSpan.FromMinutes(0);
                    private ConstructionResultProcessor processor;
                    private ComplexScoringConfig.ConstructionProject project;
                    /// <summary>
                    /// Only types that appear in some required group are ever recorded, so an
                    /// unlisted type punched twice never gets the Already visited note.
                    /// </summary>
                    private List<String> constructionControlTypes = new List<string>();
                    public ConstructionProjectTracker(ConstructionResultProcessor processor, ComplexScoringConfig.ConstructionProject project)
                    {
                        this.processor = processor;
                        this.project = project;
                    }
                    public ComplexScoringConfig.ConstructionProject Project
                    {
                        get
                        {
                            return this.project;
                        }
                    }
                    /// <summary>
                    /// Completion is rechecked on each new type. A group is met when at least one
                    /// of its types has been recorded, or when it lists none, and every group must
                    /// be met. E.g. with groups [A, B] and [C] and A recorded, punching C meets the
                    /// first group through A and the second through C, so the project completes.
                    /// </summary>
                    public void CheckAndAddControl(SplitWorking split, String constructionControlTypePunched)
                    {
                        // A repeated type only adds a note and never re-triggers the completion
                        // check.
                        if (this.constructionControlTypes.Contains(constructionControlTypePunched))
                        {
                            split.AddNote("Already visited");
                        }
                        else
                        {
                            Boolean complete = true;
                            Boolean foundConstructionControlType = false;
                            foreach (ComplexScoringConfig.ConstructionControlsRequired ccr in this.processor.Result.CourseVariant.Course.ComplexScoringConfig.ConstructionSettings.ConstructionControlsRequired)
                            {
                                // Once a group is found unmet the later groups are not checked for
                                // completion, but a punched type only listed in a later group is
                                // still recorded on this punch.
                                if (!complete && !foundConstructionControlType && ccr.ConstructionControlType.Contains(constructionControlTypePunched))
                                {
                                    foundConstructionControlType = true;
                                    this.constructionControlTypes.Add(constructionControlTypePunched);
                                }
                                if (complete)
                                {
                                    List<String> remaining = new List<string>(ccr.ConstructionControlType);
                                    Boolean groupMet = false;
                                    if (remaining.Contains(constructionControlTypePunched))
                                    {
                                        foundConstructionControlType = true;
                                        this.constructionControlTypes.Add(constructionControlTypePunched);
                                    }
                                    foreach (String cct in this.constructionControlTypes)
                                    {
                                        if (remaining.Contains(cct))
                                        {
                                            remaining.Remove(cct);
                                            groupMet = true;
                                        }
                                    }
                                    // The note lists the group's missing types only while the
                                    // punched type has not been placed in a group, so a punch that
                                    // did count shows no missing list.
                                    if (remaining.Count > 0 && !groupMet)
                                    {
                                        complete = false;
                                        if (!foundConstructionControlType)
                                        {
                                            split.AddNote("No " + String.Join(", ", remaining.ToArray()));
                                        }
                                    }
                                }
                            }
                            // complete stays true only when every required group was met.
                            if (complete)
                            {
                                decimal pointsValue = 0;
                                // Without a punch time, the points value and bonus stay 0, but the
                                // project is still marked complete.
                                if (split.PunchTime() != null)
                                {
                                    pointsValue = this.processor.pointsBandComponent.PointsValue(this.processor.Result, split.PunchTime().Value, this.processor.economicFactors[this.project.Area].PointsBandControls, this.processor.Result.CourseVariant.Course.ComplexScoringConfig.ConstructionSettings.PointsSetNumberForEconomicFactors);
                                    // The bonus is the points value times the project's time
                                    // minutes, floored; for example 0.75 × 20 gives 15 minutes.
                                    // The whole time counts, so 1h10m counts as 70.
                                    this.bonusAwarded = TimeSpan.FromMinutes((int)(Math.Floor((pointsValue) * (decimal)this.project.TimeControl.Time.TotalMinutes)));
                                }
                                // Storing the tracker marks completion for ExportColumns and the
                                // award check. Freeing the area slot means later construction
                                // controls there get the No project note until a new project
                                // control is punched.
                                this.processor.completedProjects[this.project.Name] = this;
                                new ResultDetail(split, null).AddBonusTime(this.bonusAwarded);
                                split.AddNote("Complete: (" + pointsValue + ") " + this.project.Name);
                                this.processor.currentProjects[this.project.Area] = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
