/*
 * Collects, for each punched control that names custom output groups, that visit's result detail
 * into the result's group collection of the same name. It runs only when the course configures
 * custom output groups, keeps no storage of its own and never marks a punch invalid.
 */
using System;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private class CustomOutputGroupControlResultProcessor : ResultProcessorBaseNew
            {
                public CustomOutputGroupControlResultProcessor(ComplexScoringResult result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.CustomOutputGroup != null;}
                }

                public override void InitaliseStorage() { }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (punch.Control.ComplexScoringConfig.CustomOutputGroupControl != null)
                    {
                        foreach (ComplexScoringConfig.CustomOutputGroupControl customOutputGroupControl in punch.Control.ComplexScoringConfig.CustomOutputGroupControl)
                        {
                            // Every group named on a control must already be a key in the result's
                            // group map; an unknown name stops processing with an
                            // InvalidOperationException instead of creating the group.
                            if (!Result.customOutputGroups.ContainsKey(customOutputGroupControl.CustomOutputGroup))
                            {
                                throw new InvalidOperationException("Custom output group does not exist: " + customOutputGroupControl.CustomOutputGroup);
                            }
                            // Each call appends the detail again, so a group listed twice on one
                            // control receives it twice.
                            Result.customOutputGroups[customOutputGroupControl.CustomOutputGroup].Add(line.ResultDetail);
                        }
                    }
                }
            }
        }
    }
}
