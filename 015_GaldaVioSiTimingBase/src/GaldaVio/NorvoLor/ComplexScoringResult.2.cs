/*
 * Scores control-group, finish-ranking and sequence rules for a ComplexScoringResult through
 * nested result processors that share that result. Each processor reads its settings from the
 * course's ComplexScoringConfig and the per-control ControlGroupControl entries. It then receives
 * the team punches one at a time through ProcessPunch, together with a flag saying whether the
 * punch is already invalid. Along the way it keeps running state such as visited-control sets,
 * capped totals or maxima, and records point or time changes by creating ResultDetail objects for
 * the result and the current line. AfterAllPunches settles rules that need the whole punch list.
 * ExportColumns and PrintFooter then copy the base class lists and append columns or footer rows
 * built from the accumulated state, so they should be read after processing has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using System.Xml.Serialization;
using System.Drawing;

namespace GaldaVio.NorvoLor
{
    public partial class ComplexScoringResult
    {
        #region otherClasses

        private static partial class ResultProcessorContainer
        {
            #region ResultProcessors


            private partial class ControlGroupNumberVisitsResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// For each group the punched control belongs to, counts the control as a new visit
                /// once for the team and once for each card number that punched it. Each new visit
                /// can add a note and, unless the rule is applied at the end, a number-of-visits
                /// bonus or penalty for the new count. Re-punching a control already in the group's
                /// visited set adds nothing: for group A with controls 1 and 2, punching 1, 2 and
                /// then 1 gives counts 1 and 2, and the third punch is ignored.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Invalid punches are not counted as visits and do not update the last-visited
                    // group, so they cannot break a contiguous run.
                    if (invalid)
                        return;
                    // A control in no group returns before any state is read or changed.
                    if (punch.Control.ComplexScoringConfig.ControlGroupControl == null ||
                        punch.Control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                        return;
                    foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in punch.Control.ComplexScoringConfig.ControlGroupControl)
                    {
                        // A group with an activation rule becomes active on its first punch.
                        // AfterAllPunches only settles end-of-course rules for active groups.
                        if (controlGroupControl.ControlGroupActive != null && !activeGroups[controlGroupControl.GroupName])
                        {
                            activeGroups[controlGroupControl.GroupName] = true;
                        }

                        // Team counting only happens for groups that have an entry in
                        // controlsVisitedPerGroupTeam. The Contains test makes each control count
                        // at most once per group.
                        if (controlsVisitedPerGroupTeam.ContainsKey(controlGroupControl.GroupName) &&
                            !controlsVisitedPerGroupTeam[controlGroupControl.GroupName].Contains(punch.Control))
                        {
                            // With ContiguousVisits, moving to a group other than the one punched
                            // last clears the visit sets of every group, so only an unbroken run
                            // counts. Trace A1, A2, B1, A3: B1 clears everything and gives B a
                            // count of 1, then A3 clears again and A restarts at 1.
                            if (controlGroupNumberVisitsLookup[controlGroupControl.GroupName].ContiguousVisits &&
                                controlGroupControl.GroupName != lastControlGroupVisitedTeam)
                            {
                                foreach (string name in controlsVisitedPerGroupTeam.Keys)
                                {
                                    controlsVisitedPerGroupTeam[name].Clear();
                                }
                            }

                            // The control is added after any clearing, so it becomes the first
                            // visit of the new run.
                            controlsVisitedPerGroupTeam[controlGroupControl.GroupName].Add(punch.Control);

                            if (!String.IsNullOrEmpty(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit))
                            {
                                line.AddNote(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit);
                            }
                            // The count scored immediately is the carried-forward visits plus the
                            // current set size. For example, 2 carried forward and 3 in the set
                            // scores 5.
                            if (controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NumberOfVisits != null &&
                                !controlGroupNumberVisitsLookup[controlGroupControl.GroupName].ApplyAtEnd)
                            {
                                // Each new visit appends one entry to the group's list, so a group
                                // collects one bonus/penalty entry per counted visit.
                                // ExportColumns later totals that list.
                                groupToBonusPenalties[controlGroupControl.GroupName].Add(numberOfVisitsResultComponent.ProcessNumberOfVisits(Result,
                                    controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NumberOfVisits, 
                                    visitsCarriedForward[controlGroupControl.GroupName] + controlsVisitedPerGroupTeam[controlGroupControl.GroupName].Count, 
                                    controlGroupControl.GroupName, line));
                            }
                        }

                        // Per-card counting mirrors the team logic for every card number on the
                        // punch, so one punch can count separately for several cards.
                        if (controlsVisitedPerGroupCard.ContainsKey(controlGroupControl.GroupName))
                        {
                            foreach (CardNumber number in punch.CardNumbersPunched)
                            {
                                if (!controlsVisitedPerGroupCard[controlGroupControl.GroupName][number].Contains(punch.Control))
                                {
                                    // Contiguity per card compares against the group that this
                                    // card punched last. Clearing only empties this card's sets,
                                    // across all groups, and leaves other cards' sets untouched.
                                    if (controlGroupNumberVisitsLookup[controlGroupControl.GroupName].ContiguousVisits &&
                                        controlGroupControl.GroupName != lastControlGroupVisitedCard[number])
                                    {
                                        foreach (string name in controlsVisitedPerGroupCard.Keys)
                                        {
                                            controlsVisitedPerGroupCard[name][number].Clear();
                                        }
                                    }

                                    // The card's visit is recorded after the optional clear, so
                                    // that card's run restarts with this control.
                                    controlsVisitedPerGroupCard[controlGroupControl.GroupName][number].Add(punch.Control);


                                    if (!String.IsNullOrEmpty(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit))
                                    {
                                        line.AddNote(controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NoteOnVisit);
                                    }
                                    // The per-card count has no carried-forward part. The label
                                    // passed on is the group name, a space and the card number.
                                    if (controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NumberOfVisits != null &&
                                        !controlGroupNumberVisitsLookup[controlGroupControl.GroupName].ApplyAtEnd)
                                    {
                                        groupToBonusPenalties[controlGroupControl.GroupName].Add(numberOfVisitsResultComponent.ProcessNumberOfVisits(Result,
                                            controlGroupNumberVisitsLookup[controlGroupControl.GroupName].NumberOfVisits,
                                            controlsVisitedPerGroupCard[controlGroupControl.GroupName][number].Count, controlGroupControl.GroupName + " " + number, line));
                                    }
                                }
                            }
                        }

                        // These updates run for every group of the punch, even when the control
                        // was already counted. For a control that belongs to several groups, the
                        // last group in its array is what the next punch is compared against.
                        lastControlGroupVisitedTeam = controlGroupControl.GroupName;
                        foreach (CardNumber card in punch.CardNumbersPunched)
                        {
                            lastControlGroupVisitedCard[card] = controlGroupControl.GroupName;
                        }
                    }
                }

                /// <summary>
                /// Applies the number-of-visits rules marked ApplyAtEnd, using the final counts. A
                /// null line is passed because the score belongs to no single punch.
                /// </summary>
                public override void AfterAllPunches()
                {
                    foreach (ComplexScoringConfig.ControlGroup controlGroup in Result.course.ComplexScoringConfig.ControlGroup)
                    {
                        // Skips groups that have no visit rule and groups that never became
                        // active.
                        if (controlGroup.ControlGroupNumberOfVisits == null || !activeGroups[controlGroup.GroupName]) continue;
                        if (controlGroup.ControlGroupNumberOfVisits.NumberOfVisits == null) continue;
                        if (!controlGroup.ControlGroupNumberOfVisits.ApplyAtEnd) continue;
                        // PerCard chooses between one team total, which includes carried-forward
                        // visits, and one entry per card in Result.cardNumbers, which uses the
                        // card's own count only.
                        if (!controlGroup.ControlGroupNumberOfVisits.PerCard)
                        {
                            groupToBonusPenalties[controlGroup.GroupName].Add(
                                numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, 
                                controlGroup.ControlGroupNumberOfVisits.NumberOfVisits, 
                                visitsCarriedForward[controlGroup.GroupName] + controlsVisitedPerGroupTeam[controlGroup.GroupName].Count, 
                                controlGroup.GroupName, null));
                        }
                        else
                        {
                            foreach (CardNumber cardNumber in Result.cardNumbers)
                            {
                                groupToBonusPenalties[controlGroup.GroupName].Add(
                                    numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, 
                                    controlGroup.ControlGroupNumberOfVisits.NumberOfVisits, 
                                    controlsVisitedPerGroupCard[controlGroup.GroupName][cardNumber].Count, 
                                    controlGroup.GroupName + " " + cardNumber, 
                                    null));

                            }
                        }
                    }
                }

                /// <summary>
                /// Builds on the base columns in a fixed order: team visit counts per group, then
                /// per-card counts for each card slot, then the summed visit bonus/penalty per
                /// group.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns);

                        foreach (string group in controlsVisitedPerGroupTeam.Keys)
                        {
                            ret.Add(new ExportColumnInt(Result.entryConcrete,
                                controlsVisitedPerGroupTeam[group].Count,
                                "Visits to " + group));
                        }


                        // Looping over a fixed number of card slots keeps the column set the same
                        // for every entry. Slots beyond this result's cards get a null value: with
                        // MaxCardNumbersExport 3 and two cards, the third slot's columns are
                        // empty.
                        for (int i = 0; i < MaxCardNumbersExport; i++)
                        {
                            foreach (string group in controlsVisitedPerGroupCard.Keys)
                            {
                                int? value = null;
                                if (Result.cardNumbers.Length > i)
                                {
                                    value = controlsVisitedPerGroupCard[group][Result.cardNumbers[i]].Count;
                                }
                                ret.Add(new ExportColumnInt(Result.entryConcrete,
                                    value,
                                    "Visits to " + group + " Card" + (i + 1)));
                            }
                        }


                        foreach (string group in groupToBonusPenalties.Keys)
                        {
                            // Combines every bonus/penalty entry collected for the group into one
                            // ResultDetailTotal.
                            ret.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, new ResultDetailTotal(Result, groupToBonusPenalties[group].ToArray()), "Bonus/Pens Visits to " + group, false));
                        }

                        return ret.ToArray();
                    }
                }

                /// <summary>
                /// Adds a label and count row for each group whose visit rule asks for
                /// PrintCountOnFooter. Team rows include carried-forward visits and per-card rows
                /// do not.
                /// </summary>
                public override string[][] PrintFooter
                {
                    get
                    {
                        List<string[]> ret = new List<string[]>(base.PrintFooter);

                        foreach (ComplexScoringConfig.ControlGroup controlGroup in Result.course.ComplexScoringConfig.ControlGroup)
                        {
                            if (controlGroup.ControlGroupNumberOfVisits == null ||
                                !controlGroup.ControlGroupNumberOfVisits.PrintCountOnFooter)
                                continue;
                            if (!controlGroup.ControlGroupNumberOfVisits.PerCard)
                            {
                                // The group name goes through FormatEnumName for display, and the
                                // count is the same sum used for team scoring.
                                ret.Add(new string[] { controlGroup.GroupName.FormatEnumName(), (visitsCarriedForward[controlGroup.GroupName] + controlsVisitedPerGroupTeam[controlGroup.GroupName].Count).ToString() });
                            }
                            else
                            {
                                foreach (CardNumber cardNumber in Result.cardNumbers)
                                {
                                    // One row per card of this result, labelled with the formatted
                                    // group name followed by the card number.
                                    ret.Add(new string[] { controlGroup.GroupName.FormatEnumName() + " " + cardNumber, controlsVisitedPerGroupCard[controlGroup.GroupName][cardNumber].Count.ToString() });
                                }
                            }
                        }

                        return ret.ToArray();
                    }

                }
            }




            /// <summary>
            /// Counts how many distinct control groups had at least one valid punch, and scores
            /// that count once at the end with the course's NumberControlGroupsVisited rule.
            /// </summary>
            private class NumberControlGroupsVisitedResultProcessor : ResultProcessorBaseNew
            {
                NumberOfVisitsResultComponent numberOfVisitsResultComponent; //running total so stored here
                List<string> controlGroupsVisited;

                /// <summary>
                /// No setup happens here; the storage is created in InitaliseStorage.
                /// </summary>
                public NumberControlGroupsVisitedResultProcessor(ComplexScoringResult result)
                    : base(result)
                {

                }

                /// <summary>
                /// Applies only when the course config has a NumberControlGroupsVisited entry.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get 
                    {
                        return this.Result.course.ComplexScoringConfig.NumberControlGroupsVisited != null;
                    }
                }


                /// <summary>
                /// Creates fresh storage. ProcessPunch and AfterAllPunches use these fields, so
                /// this has to run before them.
                /// </summary>
                public override void InitaliseStorage()
                {
                    numberOfVisitsResultComponent = new NumberOfVisitsResultComponent();
                    controlGroupsVisited = new List<string>();
                }

                /// <summary>
                /// This processor never marks a punch invalid.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Invalid punches do not add groups.
                    if (invalid)
                        return;
                    if (punch.Control.ComplexScoringConfig.ControlGroupControl == null ||
                        punch.Control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                        return;
                    foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in punch.Control.ComplexScoringConfig.ControlGroupControl)
                    {
                        // The Contains test keeps each group name once, so punching two controls
                        // of group A still counts A only once.
                        if (!controlGroupsVisited.Contains(controlGroupControl.GroupName))
                        {
                            controlGroupsVisited.Add(controlGroupControl.GroupName);
                        }
                    }
                }

                public override void AfterAllPunches()
                {
                    // Scores the distinct-group count once, labelled with the rule's Name. A null
                    // line is passed because the result is course-wide.
                    numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, Result.course.ComplexScoringConfig.NumberControlGroupsVisited.NumberOfVisits, controlGroupsVisited.Count, Result.course.ComplexScoringConfig.NumberControlGroupsVisited.Name, null);
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns);

                        // Exports the distinct-group count under a column named after the rule.
                        ret.Add(new ExportColumnInt(Result.entryConcrete,
                                controlGroupsVisited.Count,
                                "Visits to " + Result.course.ComplexScoringConfig.NumberControlGroupsVisited.Name));
                        return ret.ToArray();
                    }
                }
            }

            /// <summary>
            /// Limits the points each group can earn, separately for each points set, to a
            /// configured cap.
            /// </summary>
            private class ControlGroupCapPointsResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Maps group name to points set number to cap value.
                /// </summary>
                private Dictionary<string, Dictionary<int, decimal>> capPerGroupPerPointsSet = new Dictionary<string, Dictionary<int, decimal>>();
                /// <summary>
                /// Maps group name to points set number to the running total awarded. It is filled
                /// alongside the cap table, so both tables have the same keys.
                /// </summary>
                private Dictionary<string, Dictionary<int, decimal>> totalScorePerGroupPerPointsSet = new Dictionary<string, Dictionary<int, decimal>>();

                public ControlGroupCapPointsResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    // Both tables stay empty unless some group has a cap rule.
                    if (ProcessorApplies)
                    {
                        foreach (ComplexScoringConfig.ControlGroup group in Result.course.ComplexScoringConfig.ControlGroup)
                        {
                            if (group.ControlGroupCapPoints == null)
                                continue;
                            foreach (ComplexScoringConfig.ControlGroupCapPoints capPoints in group.ControlGroupCapPoints)
                            {
                                // Both inner tables are created together, which keeps the key sets
                                // of the two dictionaries matching.
                                if (!capPerGroupPerPointsSet.ContainsKey(group.GroupName))
                                {
                                    capPerGroupPerPointsSet.Add(group.GroupName, new Dictionary<int, decimal>());
                                    totalScorePerGroupPerPointsSet.Add(group.GroupName, new Dictionary<int, decimal>());
                                }
                                // The first cap for a group and points set is kept, and later
                                // duplicates are ignored. The running total starts at zero.
                                if (!capPerGroupPerPointsSet[group.GroupName].ContainsKey(capPoints.PointsSetNumber))
                                {
                                    capPerGroupPerPointsSet[group.GroupName].Add(capPoints.PointsSetNumber, capPoints.CapPoints);
                                    totalScorePerGroupPerPointsSet[group.GroupName].Add(capPoints.PointsSetNumber, 0);
                                }

                            }
                        }


                    }
                }
                /// <summary>
                /// True as soon as any configured group has cap rules. A null group list means the
                /// processor does not apply.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        //check if this scoring method applies
                        if (Result.course.ComplexScoringConfig.ControlGroup != null)
                        {
                            foreach (ComplexScoringConfig.ControlGroup group in Result.course.ComplexScoringConfig.ControlGroup)
                            {
                                if (group.ControlGroupCapPoints != null)
                                    return true;
                            }
                        }
                        return false;
                    }
                }
                /// <summary>
                /// Adds each capped group's points for the punched control, clipped so the running
                /// total never exceeds the cap. With a cap of 10 and a total of 7, a control worth
                /// 5 is noted "Capped" and adds 3, bringing the total to 10. After that, controls
                /// in the group add nothing.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (alreadyInvalid)
                        return false;
                    if (punch.Control.ComplexScoringConfig.ControlGroupControl == null ||
                        punch.Control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                        return false;
                    foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in punch.Control.ComplexScoringConfig.ControlGroupControl)
                    {
                        if (controlGroupControl.ControlGroupCapPoints == null)
                            continue;
                        decimal value = controlGroupControl.ControlGroupCapPoints.Points;
                        // The lookups expect the group and points set to have been seeded by the
                        // constructor from the same configuration.
                        if (value + totalScorePerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber] > capPerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber])
                        {
                            line.AddNote("Capped");
                            // The clipped value is the room left under the cap.
                            value = capPerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber] -
                                totalScorePerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber];
                        }

                        // Only positive amounts are recorded, so a control worth zero or less, or
                        // one punched after the cap is reached, creates no ResultDetail.
                        if (value > decimal.Zero)
                        {
                            new ResultDetail(Result, line).AddPoints(controlGroupControl.ControlGroupCapPoints.PointsSetNumber, value);

                            // The total grows by the clipped amount, not the configured points.
                            totalScorePerGroupPerPointsSet[controlGroupControl.GroupName][controlGroupControl.ControlGroupCapPoints.PointsSetNumber] += value;
                        }
                    }
                    // Always returns false.
                    return false;
                }
            }

            /// <summary>
            /// Awards, per group, only the value of the highest-scoring control visited. A visit
            /// that raises the maximum adds just the difference.
            /// </summary>
            private class ControlGroupMaxPointsOnlyResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Maps group name to the highest value seen so far. Every group with a max-points
                /// rule on some course control starts at 0.
                /// </summary>
                private Dictionary<string, int> maxScorePerGroup = new Dictionary<string, int>();

                public ControlGroupMaxPointsOnlyResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    // Seeds the table only when some control has a max-points rule, so each lookup
                    // in ProcessPunch finds a key.
                    if (ProcessorApplies)
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.ControlGroupControl == null ||
                                control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                                continue;
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in control.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.ControlGroupMaxPointsOnly == null)
                                    continue;
                                if (!maxScorePerGroup.ContainsKey(controlGroupControl.GroupName))
                                    maxScorePerGroup.Add(controlGroupControl.GroupName, 0);
                            }
                        }
                    }

                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.ControlGroupControl == null ||
                                control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                                continue;
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in control.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.ControlGroupMaxPointsOnly != null)
                                    return true;
                            }
                        }
                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (alreadyInvalid)
                        return false;
                    if (punch.Control.ComplexScoringConfig.ControlGroupControl == null ||
                        punch.Control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                        return false;

                    foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in punch.Control.ComplexScoringConfig.ControlGroupControl)
                    {
                        if (controlGroupControl.ControlGroupMaxPointsOnly == null)
                            continue;
                        // Visiting controls worth 3, then 5, then 4 adds +3, then +2, then
                        // nothing, for a group total of 5.
                        int value = controlGroupControl.ControlGroupMaxPointsOnly.Points;
                        if (controlGroupControl.ControlGroupMaxPointsOnly.ForMaxUseAbsValue)
                        {
                            // With ForMaxUseAbsValue, a negative control is compared by its size.
                            // If the maximum is 5, a control worth -6 compares as 6, gives a
                            // difference of 1 that is negated to -1, and raises the maximum to 6.
                            value = Math.Abs(controlGroupControl.ControlGroupMaxPointsOnly.Points);
                        }
                        // Because the maximum starts at 0, a non-positive value never records
                        // anything unless the absolute-value option turns it positive.
                        if (value > maxScorePerGroup[controlGroupControl.GroupName])
                        {
                            int pointDifference = (value - maxScorePerGroup[controlGroupControl.GroupName]);
                            if (controlGroupControl.ControlGroupMaxPointsOnly.ForMaxUseAbsValue && controlGroupControl.ControlGroupMaxPointsOnly.Points < 0)
                            {
                                pointDifference = -pointDifference;
                            }
                            new ResultDetail(Result, line).AddPoints(controlGroupControl.ControlGroupMaxPointsOnly.PointsSetNumber, pointDifference);
                            // The stored maximum is the compared value, which is the absolute
                            // value when that option is on.
                            maxScorePerGroup[controlGroupControl.GroupName] = value;
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Adds one text column per group holding its final maximum, named by the group
                /// name.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns);

                        foreach (string key in maxScorePerGroup.Keys)
                        {
                            ret.Add(new ExportColumnString(Result.entryConcrete,
                                maxScorePerGroup[key].ToString(), key));
                        }
                        return ret.ToArray();
                    }
                }

            }


            /// <summary>
            /// Awards, per group, only the largest time bonus among the visited controls. A visit
            /// that raises the largest bonus adds just the extra time.
            /// </summary>
            private class ControlGroupMaxTimeBonusOnlyResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Maps group name to the largest time seen so far. Null means that no control of
                /// the group has been visited.
                /// </summary>
                private Dictionary<string, TimeSpan?> maxTimePerGroup = new Dictionary<string, TimeSpan?>();

                public ControlGroupMaxTimeBonusOnlyResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    // Seeds every group that has a time-bonus rule on some course control with
                    // null, so ProcessPunch always finds a key.
                    if (ProcessorApplies)
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.ControlGroupControl == null ||
                                control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                                continue;
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in control.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.ControlGroupMaxTimeBonusOnly == null)
                                    continue;
                                if (!maxTimePerGroup.ContainsKey(controlGroupControl.GroupName))
                                    maxTimePerGroup.Add(controlGroupControl.GroupName, null);
                            }
                        }
                    }

                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.ControlGroupControl == null ||
                                control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                                continue;
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in control.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.ControlGroupMaxTimeBonusOnly != null)
                                    return true;
                            }
                        }
                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (alreadyInvalid)
                        return false;
                    if (punch.Control.ComplexScoringConfig.ControlGroupControl == null ||
                        punch.Control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                        return false;

                    foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in punch.Control.ComplexScoringConfig.ControlGroupControl)
                    {
                        if (controlGroupControl.ControlGroupMaxTimeBonusOnly == null)
                            continue;
                        TimeSpan value = controlGroupControl.ControlGroupMaxTimeBonusOnly.Time;
                        // The first visit to a group always records its full time. Later visits
                        // record only if they exceed the stored maximum.
                        if (maxTimePerGroup[controlGroupControl.GroupName] == null || value > maxTimePerGroup[controlGroupControl.GroupName])
                        {
                            ResultDetail detail = new ResultDetail(Result, line);
                            // Visiting 2 minutes, then 5, then 4 gives bonuses of 2 minutes, then
                            // 3 minutes, then none.
                            TimeSpan timeDifference = value;
                            if (maxTimePerGroup[controlGroupControl.GroupName] != null)
                            {
                                timeDifference = timeDifference - maxTimePerGroup[controlGroupControl.GroupName].Value;
                            }
                            detail.AddBonusTime(timeDifference);
                            maxTimePerGroup[controlGroupControl.GroupName] = value;
                        }
                    }

                    return false;
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns);

                        foreach (string key in maxTimePerGroup.Keys)
                        {
                            // Groups never visited export a null time.
                            ret.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete,
                                maxTimePerGroup[key], key, null));
                        }
                        return ret.ToArray();
                    }
                }

            }

            /// <summary>
            /// Tracks visits to controls marked compulsory within a group. After all punches, it
            /// checks those controls only for groups that are active.
            /// </summary>
            private class ControlGroupCompulsoryControlResultProcessor : ResultProcessorBaseOld
            {
                private CompulsoryControlComponent compulsoryControlComponent = new CompulsoryControlComponent();
                //working on the basis that groups with certain rules will be completed separately so no clashes otherwise
                private List<string> groupsActive = new List<string>();

                /// <summary>
                /// A group is active from the start if its activation rule is AlwaysActive, or if
                /// the named manual value of the entry is a string that contains the group name.
                /// </summary>
                public ControlGroupCompulsoryControlResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    if (Result.course.ComplexScoringConfig.ControlGroup != null)
                    {
                        foreach (ComplexScoringConfig.ControlGroup group in Result.course.ComplexScoringConfig.ControlGroup)
                        {
                            if (group.ControlGroupActive != null)
                            {
                                if (group.ControlGroupActive.AlwaysActive)
                                {
                                    groupsActive.Add(group.GroupName);
                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(group.ControlGroupActive.ManualValueFieldName))
                                    {
                                        ManualValue.ManualValueString manualValueString = Result.entry.GetManualValue(group.ControlGroupActive.ManualValueFieldName) as ManualValue.ManualValueString;
                                        // If the manual value is missing or is not a string, the
                                        // group stays inactive unless one of its controls is
                                        // punched later.
                                        if (manualValueString == null)
                                            continue;
                                        // Contains is a substring test, so a value of "AB" also
                                        // activates a group named "A".
                                        if (manualValueString.Value.Contains(group.GroupName))
                                        {
                                            groupsActive.Add(group.GroupName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// True if any course control has a compulsory group entry.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.ControlGroupControl == null ||
                                control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                                continue;
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in control.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.CompulsoryControl != null)
                                    return true;
                            }
                        }
                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (alreadyInvalid)
                        return false;
                    if (punch.Control.ComplexScoringConfig.ControlGroupControl == null ||
                        punch.Control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                        return false;
                    foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in punch.Control.ComplexScoringConfig.ControlGroupControl)
                    {
                        // Punching any control of a group with an activation rule activates that
                        // group, in addition to the constructor's activation.
                        if (controlGroupControl.ControlGroupActive != null)
                        {
                            if (!groupsActive.Contains(controlGroupControl.GroupName))
                            {
                                groupsActive.Add(controlGroupControl.GroupName);
                            }
                        }

                        // Visits are recorded for every compulsory entry, whether or not its group
                        // is active. A control that is compulsory in two groups is passed to
                        // AddControlVisit twice.
                        if (controlGroupControl.CompulsoryControl != null)
                        {
                            compulsoryControlComponent.AddControlVisit(punch.Control);
                        }
                    }
                    return false;
                }


                /// <summary>
                /// Runs the base step first. It then checks every course control and group pair
                /// marked compulsory whose group is active, so compulsory controls of inactive
                /// groups bring no result.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();

                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.ControlGroupControl == null ||
                            control.ComplexScoringConfig.ControlGroupControl.Length == 0)
                            continue;
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in control.ComplexScoringConfig.ControlGroupControl)
                        {
                            if (controlGroupControl.CompulsoryControl != null &&
                                    groupsActive.Contains(controlGroupControl.GroupName))
                            {
                                compulsoryControlComponent.CheckVisited(Result, control, controlGroupControl.CompulsoryControl);
                            }
                        }
                    }
                }

                /// <summary>
                /// Returns the course controls with at least one compulsory group entry, in course
                /// order. The break makes each control appear only once.
                /// </summary>
                private CourseControl[] GetAppropriateControls()
                {
                    List<CourseControl> ret = new List<CourseControl>();
                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        bool appropriate = false;
                        if (control.ComplexScoringConfig.ControlGroupControl != null &&
                            control.ComplexScoringConfig.ControlGroupControl.Length != 0)
                        {
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in control.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (controlGroupControl.CompulsoryControl != null)
                                {
                                    appropriate = true;
                                    break;
                                }
                            }
                        }
                        if (appropriate)
                        {
                            ret.Add(control);
                        }
                    }
                    return ret.ToArray();
                }

                /// <summary>
                /// Adds one bonus/penalty column per compulsory control, named "Compulsory" plus
                /// the control's short name.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns);

                        foreach (CourseControl control in GetAppropriateControls())
                        {
                            ret.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, compulsoryControlComponent.GetBonusPenaltyForControl(control), "Compulsory " + Result.course.Event.ControlNamingModel.CourseControlNameShort(control), false));
                        }
                        return ret.ToArray();
                    }
                }
            }



            /// <summary>
            /// Registers a finish time for later ranking when a finish control has a RankingTime
            /// rule. The bonus is decided by the ranking coordinator, not here.
            /// </summary>
            private class FinishTimeRankingResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Holds the component returned by the ranking coordinator. It stays null if no
                /// ranked finish punch with a known finish time was processed.
                /// </summary>
                RankingTimeResultComponent rankComponent;

                public FinishTimeRankingResultProcessor(ComplexScoringResult result) : 
                    base(result) { }

                /// <summary>
                /// True if any course control is a finish control with a RankingTime rule.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get 
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.FinishControl != null &&
                                    control.ComplexScoringConfig.FinishControl.RankingTime != null)
                                return true;
                        }

                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (alreadyInvalid)
                        return false;
                    if (punch.Control.ComplexScoringConfig.FinishControl != null &&
                            punch.Control.ComplexScoringConfig.FinishControl.RankingTime != null)
                    {
                        // Registration needs a finish time, so a result without one is not ranked.
                        if (Result.finishTime.HasValue)
                        {
                            // The ranked time is the finish time minus the total timeout. For
                            // example, a finish at 1:30:00 with 10 minutes of timeout is ranked as
                            // 1:20:00. A later ranked finish punch replaces the stored component.
                            rankComponent = RankingTimeResultComponent.AddToRankingCoordinator(Result, Result.course.Event.ControlNamingModel.CourseControlNameLong(punch.Control), punch.Control.ComplexScoringConfig.FinishControl.RankingTime, Result.finishTime.Value - Result.totalTimeout, null);
          
                            // The note marks the punch whose score is settled by the ranking.
                            line.AddNote("Ranked later");
                        }
                    }
                    return false;
                }



                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns);

                        // Exports the ranking bonus, or null if the result was never registered.
                        ret.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, rankComponent != null ? rankComponent.Bonus : null, "Finish Ranking", false));
                        return ret.ToArray();
                    }
                }

            }


            private partial class SequenceResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Components that evaluate sequence rules: multipliers, time, points, time bands,
                /// bonus/penalty, ranges, skills and pre-points.
                /// </summary>
                MultiplierControlComponent multiplierControlComponent;
                TimeControlResultComponent timeControlComponent;
                PointsControlResultComponent pointsControlComponent;
                TimeBandControlResultCompenent timeBandControlResultComponent;
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent;
                BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                SkillsResultComponent skillsResultComponent;
                PrePointResultComponent prePointResultComponent;

                /// <summary>
                /// Maps an int key to a list of names.
                /// </summary>
                Dictionary<int, List<string>> sequencesComplete;
                /// <summary>
                /// Maps each Sequence configuration to its ResultDetailTotal bonus.
                /// </summary>
                Dictionary<ComplexScoringConfig.Sequence, ResultDetailTotal> sequenceBonuses;
                /// <summary>
                /// Per int key, a count for each card number.
                /// </summary>
                Dictionary<int, Dictionary<CardNumber, int>> numSequencesCompletePerCard;
                /// <summary>
                /// Per int key, the team punches gathered for the sequence in progress.
                /// </summary>
                Dictionary<int, List<TeamPunch>> currentSequenceTeam;
                /// <summary>
                /// Per int key and card number, the punches gathered for that card's sequence in
                /// progress.
                /// </summary>
                Dictionary<int, Dictionary<CardNumber, List<TeamPunch>>> currentSequencePerCard;
                Dictionary<int, List<string>> sequencesActive;
                /// <summary>
                /// Maps each Sequence configuration to the ResultDetailTotal penalty for not
                /// completing it.
                /// </summary>
                Dictionary<ComplexScoringConfig.Sequence, ResultDetailTotal> sequencesNotCompletedPenalties;
                Dictionary<int, ResultDetailTotal> sequencesBonusPenaltyRangesBonuses;
                /// <summary>
                /// Per int key, a current contiguous count and the largest such count reached.
                /// </summary>
                Dictionary<int, int> contiguousCorrectSequences;
                Dictionary<int, int> maxContiguousCorrectSequences;

                /// <summary>
                /// Per int key, a nullable time, where null means no time is held.
                /// </summary>
                Dictionary<int, TimeSpan?> sequencesStartControlTimes;


                /// <summary>
                /// No setup happens beyond the base constructor.
                /// </summary>
                public SequenceResultProcessor(ComplexScoringResult result)
                    : base(result)
                {

                }

                /// <summary>
                /// Applies only when SequenceSettings has at least one element. A null array and an
                /// empty array both turn the processor off.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.SequenceSettings != null &&
                            Result.course.ComplexScoringConfig.SequenceSettings.Length > 0;
                    }
                }

            }

            #endregion


        }

        #endregion
    }
}
