/*
 * Totals, per control-group name, the points a competitor earns at that group's controls in one
 * chosen points set, and exports each total as a "Total Points <name>" column. InitaliseStorage
 * must run first: it seeds every group name that carries ControlGroupTotalPoints with zero.
 * ProcessPunch then adds into those entries one punch at a time, and ExportColumns reads them
 * afterwards.
 */
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private class ControlGroupTotalPointsResultProcessor : ResultProcessorBaseNew
            {
                private Dictionary<string, decimal> groupToPoints;

                public ControlGroupTotalPointsResultProcessor(ComplexScoringResult result) : base(result) { }

                /// <summary>
                /// Applies as soon as any control of the course's only variant has a group entry
                /// with ControlGroupTotalPoints set; one such entry is enough.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.ControlGroupControl != null && control.ComplexScoringConfig.ControlGroupControl.Length > 0)
                            {
                                foreach (ComplexScoringConfig.ControlGroupControl groupControl in control.ComplexScoringConfig.ControlGroupControl)
                                {
                                    if (groupControl.ControlGroupTotalPoints != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.groupToPoints = new Dictionary<string, decimal>();
                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.ControlGroupControl != null && control.ComplexScoringConfig.ControlGroupControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.ControlGroupControl groupControl in control.ComplexScoringConfig.ControlGroupControl)
                            {
                                // A group name listed on several controls is seeded only once, so
                                // all of those controls feed one shared total.
                                if (groupControl.ControlGroupTotalPoints != null && !this.groupToPoints.ContainsKey(groupControl.GroupName))
                                {
                                    this.groupToPoints.Add(groupControl.GroupName, 0);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Never invalidates a punch; this processor only accumulates.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (punch.Control.ComplexScoringConfig.ControlGroupControl != null && punch.Control.ComplexScoringConfig.ControlGroupControl.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ControlGroupControl groupControl in punch.Control.ComplexScoringConfig.ControlGroupControl)
                        {
                            if (groupControl.ControlGroupTotalPoints != null)
                            {
                                // The indexer throws KeyNotFoundException if the name was not
                                // seeded, and a missing points total counts as 0. Each entry reads
                                // its own PointsSetNumber, so controls that share a group name
                                // still add into one sum; e.g. punches worth 5 and 3 at two
                                // controls of group A give A = 8.
                                this.groupToPoints[groupControl.GroupName] += line.ResultDetail.GetPointsTotal(groupControl.ControlGroupTotalPoints.PointsSetNumber) ?? 0;
                            }
                        }
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
                        // One column per seeded group, holding the decimal total as text from
                        // ToString, so its formatting follows the current culture.
                        foreach (string name in this.groupToPoints.Keys)
                        {
                            list.Add(new ExportColumnString(Result.entryConcrete, groupToPoints[name].ToString(), "Total Points " + name));
                        }
                        return list.ToArray();
                    }
                }
            }
        }
    }
}
