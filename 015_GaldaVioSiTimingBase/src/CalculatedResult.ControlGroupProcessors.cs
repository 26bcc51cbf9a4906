using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// This is the CalculatedResult
    /// </summary>
    public static partial class CalculatedResult
    {
        #region ResultProcessorContainerComplex

        /// <summary>
        /// Guts of the CalculatedResult.
        /// </summary>
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// Calculate the bonus based on the number of control groups visited
            /// </summary>
            private partial class NumberControlGroupsVisitedResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Process an individual punch
                /// </summary>
                /// <param name="split">The individual split being processed</param>
                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid splits do not mark a group as visited.
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
                        {
                            // Each group is counted once however many of its controls are punched
                            // or how often.
                            if (!controlGroupsVisited.Contains(controlGroupControl.GroupName))
                            {
                                controlGroupsVisited.Add(controlGroupControl.GroupName);
                            }
                        }
                    }
                }

                /// <summary>
                /// Calculates the times (splits, etc) after all the punches have been processed
                /// </summary>
                /// <param name="getSplitTotal">A delegate to get the total split for a specific punch code</param>
                /// <param name="createSplitForAdjustment">A delegate to create a special split for adjustment (does not need a split shortname option as file structure is simple by that time)</param>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    // One adjustment per rule, each using the count for that rule's groups.
                    foreach (ComplexScoringConfig.NumberControlGroupsVisited numberControlGroupsVisited in Result.CourseVariant.Course.ComplexScoringConfig.NumberControlGroupsVisited)
                    {
                        numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, createSplitForAdjustment, numberControlGroupsVisited.NumberOfVisits, VisitedCount(numberControlGroupsVisited), numberControlGroupsVisited.Name);
                    }
                }

                /// <summary>
                /// Gets the visited count
                /// </summary>
                /// <param name="numberControlGroupsVisited"></param>
                /// <returns></returns>
                private int VisitedCount(ComplexScoringConfig.NumberControlGroupsVisited numberControlGroupsVisited)
                {
                    // With no groups listed, the count is every group visited on any control.
                    if (numberControlGroupsVisited.ControlGroup == null || numberControlGroupsVisited.ControlGroup.Length == 0)
                    {
                        return controlGroupsVisited.Count;
                    }
                    else
                    {
                        int count = 0;
                        // Otherwise only the listed groups count, so visits to other groups are
                        // ignored.
                        foreach (ComplexScoringConfig.NumberControlGroupsVisitedControlGroup numberControlGroupsVisitedControlGroup in numberControlGroupsVisited.ControlGroup)
                        {
                            if (controlGroupsVisited.Contains(numberControlGroupsVisitedControlGroup.GroupName))
                            {
                                count++;
                            }
                        }
                        return count;
                    }
                }

                /// <summary>
                /// Gets the export columns for this entry
                /// </summary>
                /// <param name="entry">The entry we relate to</param>
                /// <param name="splitTotal">The total split (normally the total time)</param>
                /// <returns>The export columns for this entry</returns>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    // One column per rule, in configuration order, matching what AfterAllPunches
                    // scored.
                    foreach (ComplexScoringConfig.NumberControlGroupsVisited numberControlGroupsVisited in Result.CourseVariant.Course.ComplexScoringConfig.NumberControlGroupsVisited)
                    {
                        exportColumns.Add(new ExportColumnInt(entry, VisitedCount(numberControlGroupsVisited), "Visits to " + numberControlGroupsVisited.Name));
                    }

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            ///     Calculate the bonus based on up to a certain number of points in control groups
            /// </summary>
            private class ControlGroupCapPointsResultProcessor : ResultProcessorBase
            {
                /// <summary>
                ///     The actual cap for each group (purely there for a bit of run-time optimisation)
                /// </summary>
                private Dictionary<string, Dictionary<int, decimal>> capPerGroupPerPointsSet;

                /// <summary>
                ///     The score we have achieved to date (to manage the cap)
                /// </summary>
                private Dictionary<string, Dictionary<int, decimal>> totalScorePerGroupPerPointsSet;

                /// <summary>
                ///     cTor
                /// </summary>
                /// <param name="result">The result we are calculating</param>
                public ControlGroupCapPointsResultProcessor(SplitWorking.ResultWorking result)
                    : base(result) { }

                /// <summary>
                ///     Does this processor do anything in this event?
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        // Applies only when the course defines at least one control group with a
                        // cap.
                        if (Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup != null)
                        {
                            foreach (ComplexScoringConfig.ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                            {
                                if (controlGroup.ControlGroupCapPoints != null)
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                ///     Initialise this componment
                /// </summary>
                public override void InitaliseStorage()
                {
                    capPerGroupPerPointsSet = new Dictionary<string, Dictionary<int, decimal>>();
                    totalScorePerGroupPerPointsSet = new Dictionary<string, Dictionary<int, decimal>>();
                    // Entries exist only for groups with a cap, and ProcessPunch indexes these
                    // dictionaries directly, so a control whose group has no cap entry would throw
                    // KeyNotFoundException.
                    foreach (ComplexScoringConfig.ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                    {
                        if (controlGroup.ControlGroupCapPoints != null)
                        {
                            foreach (ComplexScoringConfig.ControlGroupCapPoints capPoints in controlGroup.ControlGroupCapPoints)
                            {
                                // Both dictionaries get keys together, so a group in one is always
                                // in the other.
                                if (!capPerGroupPerPointsSet.ContainsKey(controlGroup.GroupName))
                                {
                                    capPerGroupPerPointsSet.Add(controlGroup.GroupName, new Dictionary<int, decimal>());
                                    totalScorePerGroupPerPointsSet.Add(controlGroup.GroupName, new Dictionary<int, decimal>());
                                }
                                // Only the first cap for a group and points set is kept; later
                                // duplicates are ignored.
                                if (!capPerGroupPerPointsSet[controlGroup.GroupName].ContainsKey(capPoints.PointsSetNumber))
                                {
                                    capPerGroupPerPointsSet[controlGroup.GroupName].Add(capPoints.PointsSetNumber, capPoints.CapPoints);
                                    totalScorePerGroupPerPointsSet[controlGroup.GroupName].Add(capPoints.PointsSetNumber, 0);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                ///     Determines if this process invalidates the split
                /// </summary>
                /// <param name="split">The split</param>
                /// <returns>False</returns>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                ///     Track points for the cap
                /// </summary>
                /// <param name="split">The split to process</param>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
                        {
                            if (controlGroupControl.ControlGroupCapPoints != null)
                            {
                                decimal points = controlGroupControl.ControlGroupCapPoints.Points;
                                // Running total plus this control's points is compared with the
                                // cap for the same group and points set; e.g. cap 10, total 8,
                                // points 5 gives 2.
                                if (points + totalScorePerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber] > capPerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber])
                                {
                                    split.AddNote("Capped");
                                    //Cap this but don't miss!
                                    points = capPerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber] - totalScorePerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber];
                                }
                                // Zero or negative remainders add nothing, which covers punches
                                // once the cap is already reached; negative configured points are
                                // also dropped here.
                                if (points > 0)
                                {
                                    new ResultDetail(split, null).AddPoints(controlGroupControl.ControlGroupCapPoints.PointsSetNumber, points);
                                    // The running total is kept per group and per points set, so
                                    // caps in different sets do not share a budget.
                                    totalScorePerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber] += points;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            ///     Calculate the bonus based on over all the highest points
            /// </summary>
            private class ControlGroupMaxPointsOnlyResultProcessor : ResultProcessorBase
            {
                /// <summary>
                ///     The maximum score per group (we use this to calulate the diff)
                /// </summary>
                private Dictionary<string, int> maxScorePerGroup;

                /// <summary>
                ///     cTor
                /// </summary>
                /// <param name="result">The result we are calculating</param>
                public ControlGroupMaxPointsOnlyResultProcessor(SplitWorking.ResultWorking result)
                    : base(result) { }

                /// <summary>
                ///     Does this processor do anything in this event?
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.ControlGroupControl != null && courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                            {
                                foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
                                {
                                    if (controlGroupControl.ControlGroupMaxPointsOnly != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                ///     Initialise this componment
                /// </summary>
                public override void InitaliseStorage()
                {
                    maxScorePerGroup = new Dictionary<string, int>();
                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                    {
                        if (courseControl.ComplexScoringConfig.ControlGroupControl != null && courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.ControlGroupMaxPointsOnly != null)
                                {
                                    if (!maxScorePerGroup.ContainsKey(controlGroupControl.GroupName))
                                    {
                                        // Groups start at zero, so a positive value on the first
                                        // punch is always credited and a value of zero or below is
                                        // not unless absolute values are used.
                                        maxScorePerGroup.Add(controlGroupControl.GroupName, 0);
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                ///     Determines if this process invalidates the split
                /// </summary>
                /// <param name="split">The split</param>
                /// <returns>False</returns>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                ///     Track the highest points per group
                /// </summary>
                /// <param name="split">The split to process</param>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
                        {
                            if (controlGroupControl.ControlGroupMaxPointsOnly != null)
                            {
                                // Only a value above the group's best so far changes the score, so
                                // lower or equal values in the same group add nothing.
                                int points = controlGroupControl.ControlGroupMaxPointsOnly.Points;
                                if (controlGroupControl.ControlGroupMaxPointsOnly.ForMaxUseAbsValue)
                                {
                                    points = Math.Abs(controlGroupControl.ControlGroupMaxPointsOnly.Points);
                                }
                                if (points > maxScorePerGroup[controlGroupControl.GroupName])
                                {
                                    // The diff is the increase over the best value already
                                    // credited, so each group's total equals its best value; e.g.
                                    // best 3, new 5 adds 2 rather than 5.
                                    int diff = points - maxScorePerGroup[controlGroupControl.GroupName];
                                    if (controlGroupControl.ControlGroupMaxPointsOnly.ForMaxUseAbsValue)
                                    {
                                        // With absolute values the comparison is on magnitude, but
                                        // a negative configured value takes points away, so the
                                        // increase is negated; e.g. best 3, new -5 compares 5
                                        // against 3 and adds -2.
                                        if (controlGroupControl.ControlGroupMaxPointsOnly.Points < 0)
                                        {
                                            diff = -diff;
                                        }
                                    }
                                    new ResultDetail(split, null).AddPoints(controlGroupControl.ControlGroupMaxPointsOnly.PointsSetNumber, diff);
                                    // Stores the magnitude when absolute values are in use, so
                                    // later punches are compared by size regardless of sign.
                                    maxScorePerGroup[controlGroupControl.GroupName] = points;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Gets the export columns for this entry
                /// </summary>
                /// <param name="entry">The entry we relate to</param>
                /// <param name="splitTotal">The total split (normally the total time)</param>
                /// <returns>The export columns for this entry</returns>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    // One column per group, named by group, holding the best value reached; a
                    // group never visited exports zero.
                    foreach (string group in maxScorePerGroup.Keys)
                    {
                        exportColumns.Add(new ExportColumnString(entry, maxScorePerGroup[group].ToString(), group));
                    }

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            ///     Calculate the bonus based on over all the highest time bonus
            /// </summary>
            private class ControlGroupMaxTimeBonusOnlyResultProcessor : ResultProcessorBase
            {
                /// <summary>
                ///     The maximum time bonus per group (we use this to calulate the diff)
                /// </summary>
                private Dictionary<string, TimeSpan?> maxTimePerGroup;

                /// <summary>
                ///     cTor
                /// </summary>
                /// <param name="result">The result we are calculating</param>
                public ControlGroupMaxTimeBonusOnlyResultProcessor(SplitWorking.ResultWorking result)
                    : base(result) { }

                /// <summary>
                ///     Does this processor do anything in this event?
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.ControlGroupControl != null && courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                            {
                                foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
                                {
                                    if (controlGroupControl.ControlGroupMaxTimeBonusOnly != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                ///     Initialise this componment
                /// </summary>
                public override void InitaliseStorage()
                {
                    maxTimePerGroup = new Dictionary<string, TimeSpan?>();
                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                    {
                        if (courseControl.ComplexScoringConfig.ControlGroupControl != null && courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.ControlGroupMaxTimeBonusOnly != null)
                                {
                                    if (!maxTimePerGroup.ContainsKey(controlGroupControl.GroupName))
                                    {
                                        // Null marks a group with no time credited yet, so the
                                        // first punch in the group always counts and unvisited
                                        // groups export no time.
                                        maxTimePerGroup.Add(controlGroupControl.GroupName, null);
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                ///     Determines if this process invalidates the split
                /// </summary>
                /// <param name="split">The split</param>
                /// <returns>False</returns>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                ///     Track the highest time bonus per group
                /// </summary>
                /// <param name="split">The split to process</param>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
                        {
                            if (controlGroupControl.ControlGroupMaxTimeBonusOnly != null)
                            {
                                TimeSpan time = controlGroupControl.ControlGroupMaxTimeBonusOnly.Time;
                                // Time bonus works like the points maximum: only the increase over
                                // the best time so far is credited, so the group total equals its
                                // best bonus; e.g. best 30s, new 45s adds 15s.
                                if (!maxTimePerGroup[controlGroupControl.GroupName].HasValue || time > maxTimePerGroup[controlGroupControl.GroupName].Value)
                                {
                                    // When no time has been seen yet the full time is credited,
                                    // measured from zero.
                                    new ResultDetail(split, null).AddBonusTime(time - (maxTimePerGroup[controlGroupControl.GroupName].HasValue ? maxTimePerGroup[controlGroupControl.GroupName].Value : new TimeSpan()));
                                    maxTimePerGroup[controlGroupControl.GroupName] = time;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                ///     Gets the export columns for this entry
                /// </summary>
                /// <param name="entry">The entry we relate to</param>
                /// <param name="splitTotal">The total split (normally the total time)</param>
                /// <returns>The export columns for this entry</returns>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (string group in maxTimePerGroup.Keys)
                    {
                        exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, maxTimePerGroup[group], group, null));
                    }

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            ///     Ensures a compulsory controls has been visited if any member of the group has been visited
            /// </summary>
            private class ControlGroupCompulsoryControlResultProcessor : ResultProcessorBase
            {
                /// <summary>
                ///     The component to handle the compulsory control calculation
                /// </summary>
                private CompulsoryControlComponent compulsoryControlComponent;

                /// <summary>
                ///     Groups that are active for this entry
                /// </summary>
                private List<string> groupsActive;

                /// <summary>
                ///     cTor
                /// </summary>
                /// <param name="result">The result we are calculating</param>
                public ControlGroupCompulsoryControlResultProcessor(SplitWorking.ResultWorking result)
                    : base(result) { }

                /// <summary>
                ///     Does this processor do anything in this event?
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.ControlGroupControl != null && courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                            {
                                foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
                                {
                                    if (controlGroupControl.CompulsoryControl != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                ///     Initialise this componment
                /// </summary>
                public override void InitaliseStorage()
                {
                    compulsoryControlComponent = new CompulsoryControlComponent();
                    groupsActive = new List<string>();
                    if (Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup != null)
                    {
                        foreach (ComplexScoringConfig.ControlGroup controlGroup in Result.CourseVariant.Course.ComplexScoringConfig.ControlGroup)
                        {
                            if (controlGroup.ControlGroupActive != null)
                            {
                                // A group is active from the start when it is always active, or
                                // when the entry's named manual value is a string that contains
                                // the group name.
                                if (controlGroup.ControlGroupActive.AlwaysActive)
                                {
                                    groupsActive.Add(controlGroup.GroupName);
                                }
                                else if (!string.IsNullOrEmpty(controlGroup.ControlGroupActive.ManualValueFieldName))
                                {
                                    ManualValue.ManualValueString manualValueString = Result.Entry.GetManualValue(controlGroup.ControlGroupActive.ManualValueFieldName) as ManualValue.ManualValueString;
                                    // Contains does a substring match, so a group name that is
                                    // part of another name also activates.
                                    if (manualValueString != null && manualValueString.Value.Contains(controlGroup.GroupName))
                                    {
                                        groupsActive.Add(controlGroup.GroupName);
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                ///     Determines if this process invalidates the split
                /// </summary>
                /// <param name="split">The split</param>
                /// <returns>False</returns>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                ///     Track active groups and compulsory control visits
                /// </summary>
                /// <param name="split">The split to process</param>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.ControlGroupControl != null && split.CourseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                    {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl)
                        {
                            // A group also becomes active once any of its controls with an
                            // activation setting is punched, so compulsory checks can start
                            // mid-course.
                            if (controlGroupControl.ControlGroupActive != null && !groupsActive.Contains(controlGroupControl.GroupName))
                            {
                                groupsActive.Add(controlGroupControl.GroupName);
                            }
                            if (controlGroupControl.CompulsoryControl != null)
                            {
                                // The visit is recorded against the control itself, once for each
                                // compulsory group entry it carries.
                                compulsoryControlComponent.AddControlVisit(split.CourseControl);
                            }
                        }
                    }
                }

                /// <summary>
                ///     Calculates the times (splits, etc) after all the punches have been processed
                /// </summary>
                /// <param name="getSplitTotal">A delegate to get the total split for a specific punch code</param>
                /// <param name="createSplitForAdjustment">A delegate to create a special split for adjustment (does not need a split shortname option as file structure is simple by that time)</param>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    // Base processing runs first, and the check only follows once every punch has
                    // updated the active groups and visits.
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                    {
                        if (courseControl.ComplexScoringConfig.ControlGroupControl != null && courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.CompulsoryControl != null)
                                {
                                    // Compulsory controls are checked only for active groups;
                                    // inactive groups are never penalised.
                                    if (groupsActive.Contains(controlGroupControl.GroupName))
                                    {
                                        compulsoryControlComponent.CheckVisited(Result, getSplitTotal, createSplitForAdjustment, courseControl, controlGroupControl.CompulsoryControl);
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Gets the export columns for this entry
                /// </summary>
                /// <param name="entry">The entry we relate to</param>
                /// <param name="splitTotal">The total split (normally the total time)</param>
                /// <returns>The export columns for this entry</returns>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                    {
                        if (courseControl.ComplexScoringConfig.ControlGroupControl != null && courseControl.ComplexScoringConfig.ControlGroupControl.Length > 0)
                        {
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.CompulsoryControl != null)
                                {
                                    // Only one column per control, even if it belongs to several
                                    // compulsory groups.
                                    exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, compulsoryControlComponent.GetBonusPenaltyForControl(courseControl), "Compulsory " + Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(courseControl), false));
                                    // Stops after the first compulsory group entry so a control is
                                    // not exported twice.
                                    break;
                                }
                            }
                        }
                    }

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            ///     Calculate bonus based on finish time
            /// </summary>
            private class FinishTimeRankingResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// The ranking component
                /// </summary>
                private RankingTimeResultComponent rankComponent;

                /// <summary>
                ///     cTor
                /// </summary>
                /// <param name="result">The result we are calculating</param>
                public FinishTimeRankingResultProcessor(SplitWorking.ResultWorking result)
                    : base(result) { }

                /// <summary>
                ///     Does this processor do anything in this event?
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.FinishControl != null && courseControl.ComplexScoringConfig.FinishControl.RankingTime != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                ///     Initialise this componment
                /// </summary>
                public override void InitaliseStorage()
                {
                    // Stays null until a finish punch is ranked, and the export then passes a null
                    // bonus.
                    rankComponent = null;
                }

                /// <summary>
                ///     Determines if this process invalidates the split
                /// </summary>
                /// <param name="split">The split</param>
                /// <returns>False</returns>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                ///     Add the finish time to the ranking
                /// </summary>
                /// <param name="split">The split to process</param>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.FinishControl != null && split.CourseControl.ComplexScoringConfig.FinishControl.RankingTime != null)
                    {
                        // A ranked finish without a finish time is skipped and earns no ranking.
                        if (split.FinishTime != null)
                        {
                            // The bonus is decided later by the ranking coordinator across
                            // entries, so this split only gets a note now.
                            rankComponent = RankingTimeResultComponent.AddToRankingCoordinator(Result, Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(split.CourseControl), split.CourseControl.ComplexScoringConfig.FinishControl.RankingTime, split.FinishTime.Value, null);
                            split.AddNote("Ranked later");
                        }
                    }
                }

                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rankComponent != null ? rankComponent.Bonus : null, "Finish Ranking", false));

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            /// Checks the sequence based scoring
            /// </summary>
            private partial class SequenceResultProcessor : ResultProcessorBase
            {
                #region Modules

                /// <summary>
                /// The multiplier control module
                /// </summary>
                private MultiplierControlComponent multiplierControlComponent;

                /// <summary>
                /// The time control module
                /// </summary>
                private TimeControlResultComponent timeControlComponent;

                /// <summary>
                /// The points control module
                /// </summary>
                private PointsControlResultComponent pointsControlComponent;

                /// <summary>
                /// The time band control module
                /// </summary>
                private TimeBandControlResultCompenent timeBandControlResultComponent;

                /// <summary>
                /// The bonus penalty module
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent;

                /// <summary>
                /// The bonus penalty range module
                /// </summary>
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

                /// <summary>
                /// The skills result module
                /// </summary>
                private SkillsResultComponent skillsResultComponent;

                /// <summary>
                /// The pre-point result module
                /// </summary>
                private PrePointResultComponent prePointResultComponent;

                #endregion Modules

                #region Sequence attributes

                /// <summary>
                /// The sequences complete counter
                /// </summary>
                private Dictionary<int, List<string>> sequencesComplete;

                /// <summary>
                /// The sequences bonus counter
                /// </summary>
                private Dictionary<ComplexScoringConfig.Sequence, ResultDetailTotal> sequenceBonuses;

                /// <summary>
                /// The num sequences complete per comp
                /// </summary>
                private Dictionary<int, Dictionary<PunchCompetitor, int>> numSequencesCompletePerComp;

                /// <summary>
                /// The current sequence entry
                /// </summary>
                private Dictionary<int, List<SequencePunch>> currentSequenceEntry;

                /// <summary>
                /// The current sequence per comp
                /// </summary>
                private Dictionary<int, Dictionary<PunchCompetitor, List<SequencePunch>>> currentSequencePerComp;

                /// <summary>
                /// The sequences active
                /// </summary>
                private Dictionary<int, List<string>> sequencesActive;

                /// <summary>
                /// The sequences not completed penalties
                /// </summary>
                private Dictionary<ComplexScoringConfig.Sequence, ResultDetailTotal> sequencesNotCompletedPenalties;

                /// <summary>
                /// The sequences bonus penalty range's bonuses
                /// </summary>
                private Dictionary<int, ResultDetailTotal> sequencesBonusPenaltyRangesBonuses;

                /// <summary>
                /// The contiguous correct sequences
                /// </summary>
                private Dictionary<int, int> contiguousCorrectSequences;

                /// <summary>
                /// The max contiguous correct sequences
                /// </summary>
                private Dictionary<int, int> maxContiguousCorrectSequences;

                /// <summary>
                /// The time when the start control sequence was visited
                /// </summary>
                private Dictionary<int, TimeSpan?> sequencesStartControlTimes;

                /// <summary>
                /// The start time per entry
                /// </summary>
                private Dictionary<int, TimeSpan?> sequenceStartTimePerEntry;

                /// <summary>
                /// The sequence time taken per entry
                /// </summary>
                private Dictionary<int, Dictionary<string, TimeSpan>> sequenceTimeTakensPerEntry;

                #endregion Sequence attributes

                #region Sequence helper methods

                /// <summary>
                /// Gets the sequence settings.
                /// </summary>
                /// <param name="sequenceSetNumber">The sequence set number.</param>
                /// <returns></returns>
                private ComplexScoringConfig.SequenceSettings GetSequenceSettings(int sequenceSetNumber)
                {
                    // Returns the first settings with a matching set number, or null when none
                    // match.
                    foreach (ComplexScoringConfig.SequenceSettings sequenceSettings in Result.CourseVariant.Course.ComplexScoringConfig.SequenceSettings)
                    {
                        if (sequenceSettings.SequenceSetNumber == sequenceSetNumber)
                        {
                            return sequenceSettings;
                        }
                    }
                    return null;
                }

                /// <summary>
                /// Does the sequence setting check PerComp
                /// </summary>
                /// <param name="settings">The sequence settings.</param>
                /// <returns></returns>
                private bool PerComp(ComplexScoringConfig.SequenceSettings settings)
                {
                    // Per-card types track sequences separately for each competitor rather than
                    // for the whole entry.
                    return settings.Type == ComplexScoringConfig.SequenceType.PerCard || settings.Type == ComplexScoringConfig.SequenceType.PerCardEvenDistribution;
                }

                #endregion Sequence helper methods

                /// <summary>
                /// cTor
                /// </summary>
                /// <param name="result">The result we are calculating</param>
                public SequenceResultProcessor(SplitWorking.ResultWorking result)
                    : base(result) { }

                /// <summary>
                /// Initializes the sequence with default values.
                /// </summary>
                public override void InitaliseStorage()
                {
                    #region Modules

                    multiplierControlComponent = new MultiplierControlComponent(Result);
                    timeControlComponent = new TimeControlResultComponent();
                    pointsControlComponent = new PointsControlResultComponent();
                    timeBandControlResultComponent = new TimeBandControlResultCompenent();
                    bonusPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    skillsResultComponent = new SkillsResultComponent(Result);
                    prePointResultComponent = new PrePointResultComponent(Result.PunchCompetitors);

                    #endregion Modules

					#region Sequence fromResult

					sequencesComplete = new Dictionary<int, List<string>>();
					sequenceBonuses = new Dictionary<ComplexScoringConfig.Sequence, ResultDetailTotal>();
					numSequencesCompletePerComp = new Dictionary<int, Dictionary<PunchCompetitor, int>>();
					currentSequenceEntry = new Dictionary<int, List<SequencePunch>>();
					currentSequencePerComp = new Dictionary<int, Dictionary<PunchCompetitor, List<SequencePunch>>>();
					sequencesActive = new Dictionary<int, List<string>>();
					sequencesNotCompletedPenalties = new Dictionary<ComplexScoringConfig.Sequence, ResultDetailTotal>();
					sequencesBonusPenaltyRangesBonuses = new Dictionary<int, ResultDetailTotal>();
					contiguousCorrectSequences = new Dictionary<int, int>();
					maxContiguousCorrectSequences = new Dictionary<int, int>();
					sequencesStartControlTimes = new Dictionary<int, TimeSpan?>();
					sequenceStartTimePerEntry = new Dictionary<int, TimeSpan?>();
					sequenceTimeTakensPerEntry = new Dictionary<int, Dictionary<string, TimeSpan>>();

					// Every tracking dictionary is keyed by sequence set number, and Add throws on
					// a repeated set number.
					foreach (ComplexScoringConfig.SequenceSettings sequenceSettings in Result.CourseVariant.Course.ComplexScoringConfig.SequenceSettings)
					{
						sequencesComplete.Add(sequenceSettings.SequenceSetNumber, new List<string>());
						numSequencesCompletePerComp.Add(sequenceSettings.SequenceSetNumber, new Dictionary<PunchCompetitor, int>());
						currentSequenceEntry.Add(sequenceSettings.SequenceSetNumber, new List<SequencePunch>());
						currentSequencePerComp.Add(sequenceSettings.SequenceSetNumber, new Dictionary<PunchCompetitor, List<SequencePunch>>());
						sequencesActive.Add(sequenceSettings.SequenceSetNumber, new List<string>());
						contiguousCorrectSequences.Add(sequenceSettings.SequenceSetNumber, 0);
						maxContiguousCorrectSequences.Add(sequenceSettings.SequenceSetNumber, 0);
						sequencesStartControlTimes.Add(sequenceSettings.SequenceSetNumber, null);
						sequenceStartTimePerEntry.Add(sequenceSettings.SequenceSetNumber, null);
						sequenceTimeTakensPerEntry.Add(sequenceSettings.SequenceSetNumber, new Dictionary<string, TimeSpan>());

						// Per-competitor state is created for every competitor up front, so later
						// lookups by competitor find an entry.
						foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors)
						{
							currentSequencePerComp[sequenceSettings.SequenceSetNumber].Add(punchCompetitor, new List<SequencePunch>());
							numSequencesCompletePerComp[sequenceSettings.SequenceSetNumber].Add(punchCompetitor, 0);
						}
					}
					#endregion Sequence fromResult
                }

                /// <summary>
                /// Determine whether this processor applies to the whole result.
                /// </summary>
                public override bool ProcessorApplies
                {
                    // Applies only when at least one sequence setting exists; InitaliseStorage
                    // iterates this array without a null check.
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.SequenceSettings != null && Result.CourseVariant.Course.ComplexScoringConfig.SequenceSettings.Length > 0; }
                }
            }
        }

        #endregion ResultProcessorContainerComplex
    }
}
