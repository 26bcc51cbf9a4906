using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private partial class SplitWorking : IFreeOrderStageRunSplit
        {
            public partial class ResultWorking
            {
                /// <summary>
                /// Null means elapsed times cannot be computed yet. It is set to zero when the
                /// variant has no start control; otherwise it comes from the first-lap start
                /// control's split, whose time of day may itself be null.
                /// </summary>
                private TimeSpan? startTime = null;
                /// <summary>
                /// Processor loops walk this list in insertion order. So earlier processors act
                /// first, and in FinaliseSplit a later processor's non-null total override wins.
                /// </summary>
                private List<ResultProcessorBase> processors = new List<ResultProcessorBase>();
                /// <summary>
                /// Every split in creation order. NewSplit links each new split to the last entry,
                /// and CreateSplitForCourseControl reads the last entry's excluded time.
                /// </summary>
                private List<SplitWorking> splits = new List<SplitWorking>();
                /// <summary>
                /// Numbered controls (strictly between start and finish) that received at least one
                /// valid split, each listed once.
                /// </summary>
                private List<CourseControl> controlsFound = new List<CourseControl>();
                /// <summary>
                /// Ambiguous revisit punches met during this run that had no entry in
                /// revisitDecisionsToTake. A non-empty list makes the caller run the variant again
                /// with explicit decisions for them.
                /// </summary>
                private List<RevisitDecisionPoint> revisitDecisionPointsFound = new List<RevisitDecisionPoint>();

                /// <summary>
                /// The full calculation runs here, so a constructed instance is a finished
                /// candidate result. The order of steps matters: processors must exist before
                /// BeforeAllPunches, and the punch filtering has to finish before sections consume
                /// punches.
                /// </summary>
                private ResultWorking(IEntryEventForCalculatedResult entry, bool timeOrderUsed, CombinedPunch[] combinedPunches, CourseVariant courseVariant, PunchCompetitor[] punchCompetitors, ResultCoordinator coordinator, Dictionary<RevisitDecisionPoint, bool> revisitDecisionsToTake)
                {
                    this.entry = entry;
                    this.timeOrderUsed = timeOrderUsed;
                    this.courseVariant = courseVariant;
                    this.punchCompetitors = punchCompetitors;
                    this.coordinator = coordinator;
                    this.revisitDecisionsToTake = revisitDecisionsToTake;
                    // Substitutes a fresh coordinator when the caller passes none.
                    if (this.coordinator == null)
                    {
                        this.coordinator = new ResultCoordinator();
                    }
                    // The standard container is loaded before the complex one, which fixes the
                    // order that every later processor loop follows.
                    LoadProcessors(typeof(ResultProcessorContainerStandard));
                    if (courseVariant.Course.ComplexScoring)
                    {
                        LoadProcessors(typeof(ResultProcessorContainerComplex));
                    }
                    // With no start control on the variant, timing counts from zero time of day,
                    // so a control's elapsed time equals its precedence time minus excluded time.
                    bool noStartControl = true;
                    foreach (CourseControl item in courseVariant.Controls)
                    {
                        if (item.Number == CourseControl.StartControlNumber)
                        {
                            noStartControl = false;
                            break;
                        }
                    }
                    if (noStartControl)
                    {
                        startTime = TimeSpan.Zero;
                    }
                    foreach (ResultProcessorBase processor in processors)
                    {
                        // Any adjustment split created here is added before every punch or control
                        // split.
                        processor.BeforeAllPunches(CreateSplitForAdjustment);
                    }
                    // The event filter runs first, so punches from other events are dropped
                    // entirely rather than being reported as extra punches.
                    combinedPunches = (courseVariant.Course.Event.IgnorePunchesNotFromThisEvent ? CombinedPunch.FilterByEvent(courseVariant.Course.Event, combinedPunches) : combinedPunches);
                    // Clear, Check and SiacSpecialFunction punches are only treated specially when
                    // no control on the variant accepts one of those station modes.
                    bool courseUsesSpecialStations = false;
                    foreach (CourseControl findControl in courseVariant.Controls)
                    {
                        if (findControl.ControlMaster.ContainsStationCourseMatch(new StationConfigCourse(StationMode.Clear)) || findControl.ControlMaster.ContainsStationCourseMatch(new StationConfigCourse(StationMode.Check)) || findControl.ControlMaster.ContainsStationCourseMatch(new StationConfigCourse(StationMode.SiacSpecialFunction)))
                        {
                            courseUsesSpecialStations = true;
                            break;
                        }
                    }
                    if (!courseUsesSpecialStations)
                    {
                        List<CombinedPunch> keptPunches = new List<CombinedPunch>();
                        // keepPunch is never reset. Only the special-mode punches before the first
                        // other punch are turned into extra splits, and every punch from that
                        // point on is kept. Example: Clear, Check, 31, Check gives two extra
                        // splits, and 31 plus the last Check go on to matching.
                        bool keepPunch = false;
                        foreach (CombinedPunch combinedPunch in combinedPunches)
                        {
                            if (!combinedPunch.PunchStationMode.HasValue || (combinedPunch.PunchStationMode.Value != StationMode.Clear && combinedPunch.PunchStationMode.Value != StationMode.Check && combinedPunch.PunchStationMode.Value != StationMode.SiacSpecialFunction))
                            {
                                keepPunch = true;
                            }
                            if (keepPunch)
                            {
                                keptPunches.Add(combinedPunch);
                            }
                            else
                            {
                                CreateSplitForExtraPunch(this, combinedPunch);
                            }
                        }
                        combinedPunches = keptPunches.ToArray();
                    }
                    // Each section consumes punches from the array left over by the sections
                    // before it.
                    CourseControl[][] sections = SplitCourseIntoSections(courseVariant.Controls);
                    for (int i = 0; i < sections.Length; i++)
                    {
                        // A Lap first control marks a section that may be run more than once.
                        bool repeatSection = (sections[i][0].ControlType & ControlType.Lap) > ControlType.None;
                        // For a repeating section the future controls include the section itself,
                        // so revisit checks see its controls coming round again on the next lap.
                        List<CourseControl> futureControlList = new List<CourseControl>();
                        for (int j = (repeatSection ? i : i + 1); j < sections.Length; j++)
                        {
                            futureControlList.AddRange(sections[j]);
                        }
                        CourseControl[] futureSectionControls = futureControlList.ToArray();
                        foreach (ResultProcessorBase processor in processors)
                        {
                            processor.SectionStart(sections[i]);
                        }
                        // repeatCount starts at 0 and is passed into the checks, so each lap of a
                        // repeated section gives its controls separate splits.
                        int repeatCount = 0;
                        do
                        {
                            int punchCountBefore = combinedPunches.Length;
                            // The first control's FreeOrder flag chooses the matching mode for the
                            // whole section. The check returns the punches it did not consume, and
                            // these feed the next pass or section.
                            combinedPunches = (((sections[i][0].ControlType & ControlType.FreeOrder) <= ControlType.None) ? CheckLinearSection(this, combinedPunches, sections[i], futureSectionControls, repeatCount) : CheckFreeOrderSection(this, combinedPunches, sections[i], futureSectionControls, repeatCount));
                            foreach (ResultProcessorBase processor in processors)
                            {
                                // Any processor returning true ends repetition after this pass,
                                // but every processor is still called.
                                if (processor.SectionRepeatEnd(sections[i], repeatCount))
                                {
                                    repeatSection = false;
                                }
                            }
                            repeatCount++;
                            // Inside a do-while, continue jumps to the loop condition, which is
                            // now false, so the section ends.
                            if (!repeatSection)
                            {
                                continue;
                            }
                            // Stops a repeating section once a pass after the first consumes no
                            // punch. The first pass has already left repeatCount at 1, so it is
                            // exempt.
                            if (punchCountBefore == combinedPunches.Length && repeatCount > 1)
                            {
                                repeatSection = false;
                                continue;
                            }
                            // Repetition also stops once no remaining punch matches any control of
                            // this section.
                            bool sectionPunchLeft = false;
                            foreach (CombinedPunch combinedPunch in combinedPunches)
                            {
                                foreach (CourseControl c in sections[i])
                                {
                                    if (PunchMatch(c, combinedPunch))
                                    {
                                        sectionPunchLeft = true;
                                        break;
                                    }
                                }
                                if (sectionPunchLeft)
                                {
                                    break;
                                }
                            }
                            if (!sectionPunchLeft)
                            {
                                repeatSection = false;
                            }
                        }
                        while (repeatSection);
                        // Keeps only the activities that every control of the section has. It
                        // starts from the first control's list and drops any activity that a later
                        // control lacks. Example: {A,B}, {B,C}, {B} leaves {B}.
                        List<string> commonActivities = new List<string>(sections[i][0].ActivitiesExcludeBlanks);
                        for (int controlIndex = 1; controlIndex < sections[i].Length; controlIndex++)
                        {
                            // Iterates over a copy because activities are removed from
                            // commonActivities inside the loop.
                            string[] activitiesCopy = commonActivities.ToArray();
                            foreach (string activity in activitiesCopy)
                            {
                                if (!Array.Exists<string>(sections[i][controlIndex].ActivitiesExcludeBlanks, (string findActivity) => findActivity == activity))
                                {
                                    commonActivities.Remove(activity);
                                }
                            }
                        }
                        string[] activitiesArr = commonActivities.ToArray();
                        foreach (ResultProcessorBase processor in processors)
                        {
                            // Wraps the processor's adjustment so any split it adds at section end
                            // carries the shared activities. They are set before the processor's
                            // own adjustment runs, so that adjustment can still overwrite them.
                            processor.SectionEnd(sections[i], (result, description, suppressSplit, adjustment) => CreateSplitForAdjustment(result, description, suppressSplit, (SplitWorking split) =>
                            {
                                split.activities = activitiesArr;
                                adjustment(split);
                            }));
                        }
                    }
                    // Punches that no section consumed become extra splits, in their array order.
                    foreach (CombinedPunch punch in combinedPunches)
                    {
                        CreateSplitForExtraPunch(this, punch);
                    }
                    foreach (ResultProcessorBase processor in processors)
                    {
                        // Two separate loops: every processor finishes AfterAllPunches before any
                        // processor's AfterAllPunches2 runs.
                        processor.AfterAllPunches(GetSplitTotal, CreateSplitForAdjustment);
                    }
                    foreach (ResultProcessorBase processor in processors)
                    {
                        processor.AfterAllPunches2(GetSplitTotal, CreateSplitForAdjustment);
                    }
                }

                /// <summary>
                /// Scores an entry against one course. It applies the event-wide punch block, then
                /// scores either the forced variant alone or every variant and keeps the best.
                /// </summary>
                private static ResultWorking CalculateResultInternal(IEntryEventForCalculatedResult entry, Course course, ResultCoordinator coordinator, CourseVariant forceVariant)
                {
                    PunchCombinationResult combinedPunches = entry.GetCombinedPunches();
                    CombinedPunch[] punches = combinedPunches.Punches;
                    if (course.Event.BlockPunchesBefore.HasValue)
                    {
                        List<CombinedPunch> unblockedPunches = new List<CombinedPunch>();
                        foreach (CombinedPunch combinedPunch in punches)
                        {
                            // Uses the latest possible time of the combined punch, so a punch is
                            // dropped only if even that time is before the block. A punch with no
                            // time, or one exactly at the block time, is kept.
                            TimeSpan? time = combinedPunch.PunchTime(CombinedPunchMinMax.AbsoluteMax).Time;
                            if (!time.HasValue || !(time.Value < course.Event.BlockPunchesBefore.Value))
                            {
                                unblockedPunches.Add(combinedPunch);
                            }
                        }
                        punches = unblockedPunches.ToArray();
                    }
                    if (forceVariant != null)
                    {
                        // A forced variant is returned directly, without ranking.
                        return CalculateResultInternalVariant(entry, combinedPunches.TimeOrderUsed, punches, forceVariant, combinedPunches.PunchCompetitors, coordinator);
                    }
                    List<ResultWorking> results = new List<ResultWorking>();
                    foreach (CourseVariant variant in course.Variants)
                    {
                        results.Add(CalculateResultInternalVariant(entry, combinedPunches.TimeOrderUsed, punches, variant, combinedPunches.PunchCompetitors, coordinator));
                    }
                    // Returns null when the course has no variants.
                    return ReturnBestMatch(results.ToArray());
                }

                private static ResultWorking CalculateResultInternalVariant(IEntryEventForCalculatedResult entry, bool timeOrderUsed, CombinedPunch[] combinedPunches, CourseVariant courseVariant, PunchCompetitor[] punchCompetitors, ResultCoordinator coordinator)
                {
                    // The first run has no decisions, so every ambiguous revisit punch is held
                    // back and recorded in revisitDecisionPointsFound.
                    ResultWorking resultWorking = new ResultWorking(entry, timeOrderUsed, combinedPunches, courseVariant, punchCompetitors, coordinator, new Dictionary<RevisitDecisionPoint, bool>());
                    if (resultWorking.revisitDecisionPointsFound.Count == 0)
                    {
                        return resultWorking;
                    }
                    return FindRevisitDecisionsBestMatch(entry, timeOrderUsed, combinedPunches, courseVariant, punchCompetitors, coordinator, resultWorking.revisitDecisionPointsFound.ToArray());
                }

                /// <summary>
                /// Tries every combination of use/do-not-use for the given decision points and
                /// returns the best-ranked result.
                /// </summary>
                private static ResultWorking FindRevisitDecisionsBestMatch(IEntryEventForCalculatedResult entry, bool timeOrderUsed, CombinedPunch[] combinedPunches, CourseVariant courseVariant, PunchCompetitor[] punchCompetitors, ResultCoordinator coordinator, RevisitDecisionPoint[] revisitDecisionPoints)
                {
                    Dictionary<RevisitDecisionPoint, bool> decisions = new Dictionary<RevisitDecisionPoint, bool>();
                    foreach (RevisitDecisionPoint key in revisitDecisionPoints)
                    {
                        // Every point starts as false; the branches below overwrite the values.
                        decisions.Add(key, value: false);
                    }
                    // Above MaxRevisitDecisionPoints the 2^n search is skipped, and a single
                    // result is built with every decision set to use the punch.
                    if (revisitDecisionPoints.Length > MaxRevisitDecisionPoints)
                    {
                        for (int index = 0; index < revisitDecisionPoints.Length; index++)
                        {
                            decisions[revisitDecisionPoints[index]] = true;
                        }
                        return new ResultWorking(entry, timeOrderUsed, combinedPunches, courseVariant, punchCompetitors, coordinator, decisions);
                    }
                    List<ResultWorking> results = new List<ResultWorking>();
                    // i runs from 0 to 2^n−1, and bit j of i is the decision for point j. With two
                    // points: i=0 gives false,false; i=1 gives true,false; i=2 gives false,true;
                    // i=3 gives true,true.
                    for (int i = 0; (double)i < Math.Pow(2.0, revisitDecisionPoints.Length); i++)
                    {
                        for (int j = 0; j < revisitDecisionPoints.Length; j++)
                        {
                            decisions[revisitDecisionPoints[j]] = ((uint)i & (uint)Math.Pow(2.0, j)) > 0;
                        }
                        // The same decisions dictionary is refilled on each pass. Because the
                        // constructor computes the whole result at once, each result reflects the
                        // values set just above.
                        ResultWorking resultWorking = new ResultWorking(entry, timeOrderUsed, combinedPunches, courseVariant, punchCompetitors, coordinator, decisions);
                        results.Add(resultWorking);
                        // A combination can expose ambiguous points not yet in the list. The
                        // search then restarts with the longer list and discards the results
                        // gathered so far. Each restart lengthens the list, so the count
                        // eventually passes the maximum and the all-true branch ends the
                        // recursion.
                        if (resultWorking.revisitDecisionPointsFound.Count > 0)
                        {
                            List<RevisitDecisionPoint> allDecisionPoints = new List<RevisitDecisionPoint>();
                            allDecisionPoints.AddRange(revisitDecisionPoints);
                            allDecisionPoints.AddRange(resultWorking.revisitDecisionPointsFound);
                            return FindRevisitDecisionsBestMatch(entry, timeOrderUsed, combinedPunches, courseVariant, punchCompetitors, coordinator, allDecisionPoints.ToArray());
                        }
                    }
                    return ReturnBestMatch(results.ToArray());
                }

                private static ResultWorking ReturnBestMatch(ResultWorking[] allResults)
                {
                    // Sorts the caller's array in place, best first. Array.Sort is not stable, so
                    // among full ties the winner is not fixed by input order.
                    Array.Sort(allResults, CompareByBestMatch);
                    if (allResults.Length != 0)
                    {
                        return allResults[0];
                    }
                    return null;
                }

                private static int CompareByBestMatch(ResultWorking x, ResultWorking y)
                {
                    // Each comparison is negated to give descending order. Ranking goes by
                    // GotPunchAtIdentifierControl first (for a bool, true first), then by higher
                    // MatchPercent, then by the variant with more controls.
                    int comparison = -x.GotPunchAtIdentifierControl.CompareTo(y.GotPunchAtIdentifierControl);
                    if (comparison == 0)
                    {
                        comparison = -x.MatchPercent.CompareTo(y.MatchPercent);
                    }
                    if (comparison == 0)
                    {
                        comparison = -x.courseVariant.Controls.Length.CompareTo(y.courseVariant.Controls.Length);
                    }
                    return comparison;
                }

                /// <summary>
                /// Matches controls in course order. A cursor, nextPunchIndex, only moves forward
                /// past credited punches, and punches passed over on the way are reported as
                /// extras. The method returns the punches from the cursor onward, minus null-credit
                /// punches already used.
                /// </summary>
                private static CombinedPunch[] CheckLinearSection(ResultWorking result, CombinedPunch[] combinedPunches, CourseControl[] linearSectionControls, CourseControl[] futureSectionControls, int repeatCount)
                {
                    int nextPunchIndex = 0;
                    List<CombinedPunch> nullCreditPunches = new List<CombinedPunch>();
                    for (int i = 0; i < linearSectionControls.Length; i++)
                    {
                        // A control whose time precedence needs no punch gets a split without a
                        // punch and consumes nothing.
                        if (!TimePrecedenceHelper.ContainsSourceRequiringPunch(GetTimePrecedence(linearSectionControls[i], repeatCount)))
                        {
                            CreateSplitForCourseControl(result, null, linearSectionControls[i], repeatCount);
                            continue;
                        }
                        List<CombinedPunch> skippedPunches = new List<CombinedPunch>();
                        bool found = false;
                        for (int j = nextPunchIndex; !found && j < combinedPunches.Length; j++)
                        {
                            // A null-credit punch already credited to a control is not offered to
                            // another control.
                            if (nullCreditPunches.Contains(combinedPunches[j]))
                            {
                                continue;
                            }
                            bool matched = false;
                            if (PunchMatch(linearSectionControls[i], combinedPunches[j]))
                            {
                                matched = true;
                                // The remaining controls (the rest of this section plus the later
                                // sections) are what the revisit check compares against.
                                List<CourseControl> remainingControls = new List<CourseControl>();
                                for (int k = i + 1; k < linearSectionControls.Length; k++)
                                {
                                    remainingControls.Add(linearSectionControls[k]);
                                }
                                remainingControls.AddRange(futureSectionControls);
                                if (!RevisitDecisionUsePunch(result, linearSectionControls[i], repeatCount, combinedPunches[j], remainingControls.ToArray(), skippedPunches.ToArray()))
                                {
                                    matched = false;
                                }
                            }
                            if (!matched)
                            {
                                // Rejected candidates are reported as extras once a later credited
                                // punch moves the cursor past them. If the control is never found,
                                // they stay after the cursor for the following controls.
                                skippedPunches.Add(combinedPunches[j]);
                                continue;
                            }
                            // A null-credit punch satisfies the control without moving the cursor,
                            // so the punches around it stay available to later controls.
                            if (combinedPunches[j].IsNullCredit)
                            {
                                nullCreditPunches.Add(combinedPunches[j]);
                            }
                            else
                            {
                                // A credited punch moves the cursor past itself, and the punches
                                // skipped before it become extra splits.
                                nextPunchIndex = j + 1;
                                foreach (CombinedPunch punch in skippedPunches)
                                {
                                    CreateSplitForExtraPunch(result, punch);
                                }
                                skippedPunches.Clear();
                            }
                            // The split is recorded even when invalid, and an invalid credited
                            // punch has already moved the cursor.
                            bool invalid = CreateSplitForCourseControl(result, combinedPunches[j], linearSectionControls[i], repeatCount);
                            // An invalid split normally lets the search keep looking for a better
                            // punch for the same control. For a Lap control, the first match
                            // is final.
                            if (!invalid || (linearSectionControls[i].ControlType & ControlType.Lap) > ControlType.None)
                            {
                                found = true;
                            }
                        }
                        if (found)
                        {
                            continue;
                        }
                        // If no punch was found, an Optional control gets no missing split. The
                        // same goes for a control whose stage has a void word on its last control.
                        bool optional = (linearSectionControls[i].ControlType & ControlType.Optional) > ControlType.None;
                        if (!string.IsNullOrEmpty(linearSectionControls[i].StageName))
                        {
                            CourseControl[] stageControls = result.CourseVariant.ControlsForStage(linearSectionControls[i].StageName);
                            // Only the last control of the stage is checked for the void word.
                            if (!string.IsNullOrEmpty(stageControls[stageControls.Length - 1].StageConfig.StageVoidWord))
                            {
                                optional = true;
                            }
                        }
                        if (!optional)
                        {
                            // A missing mandatory control gets a split with no punch.
                            CreateSplitForCourseControl(result, null, linearSectionControls[i], repeatCount);
                        }
                    }
                    // Punches before the cursor were either credited or already reported as
                    // extras, so only later ones are handed on.
                    List<CombinedPunch> remainingPunches = new List<CombinedPunch>();
                    for (int l = nextPunchIndex; l < combinedPunches.Length; l++)
                    {
                        if (!nullCreditPunches.Contains(combinedPunches[l]))
                        {
                            remainingPunches.Add(combinedPunches[l]);
                        }
                    }
                    return remainingPunches.ToArray();
                }

                /// <summary>
                /// Punches are taken in array order and each is tried against the section's
                /// controls in order. A punch is only ever considered for the first control it
                /// matches.
                /// </summary>
                private static CombinedPunch[] CheckFreeOrderSection(ResultWorking result, CombinedPunch[] combinedPunches, CourseControl[] freeOrderSectionControls, CourseControl[] futureSectionControls, int repeatCount)
                {
                    List<CourseControl> controlsPunched = new List<CourseControl>();
                    List<CombinedPunch> unusedPunches = new List<CombinedPunch>();
                    List<CombinedPunch> pendingExtraPunches = new List<CombinedPunch>();
                    for (int i = 0; i < combinedPunches.Length; i++)
                    {
                        bool matched = false;
                        for (int j = 0; j < freeOrderSectionControls.Length; j++)
                        {
                            if (PunchMatch(freeOrderSectionControls[j], combinedPunches[i]))
                            {
                                // Only later sections count as future controls, since order inside
                                // this section is free. The punches passed over since the last
                                // credited match are the extra punches that are checked.
                                if (!RevisitDecisionUsePunch(result, freeOrderSectionControls[j], repeatCount, combinedPunches[i], futureSectionControls, pendingExtraPunches.ToArray()))
                                {
                                    // A rejected punch is not tried against later controls in the
                                    // section and is treated as unmatched.
                                    break;
                                }
                                matched = true;
                                // A credited punch settles everything before it. Pending extras
                                // become splits and unusedPunches is cleared, so the section hands
                                // on only unmatched punches after the last credited match. A
                                // null-credit punch does not do this.
                                if (!combinedPunches[i].IsNullCredit)
                                {
                                    foreach (CombinedPunch punch in pendingExtraPunches)
                                    {
                                        CreateSplitForExtraPunch(result, punch);
                                    }
                                    pendingExtraPunches.Clear();
                                    unusedPunches.Clear();
                                }
                                bool invalid = CreateSplitForCourseControl(result, combinedPunches[i], freeOrderSectionControls[j], repeatCount);
                                // An invalid or repeated match still leaves its split but does not
                                // mark the control as punched. So a control with only an invalid
                                // split can still be matched by a later punch, and a repeat visit
                                // adds a second split.
                                if (invalid || controlsPunched.Contains(freeOrderSectionControls[j]))
                                {
                                    break;
                                }
                                controlsPunched.Add(freeOrderSectionControls[j]);
                                break;
                            }
                        }
                        if (!matched)
                        {
                            // The punch goes into both lists: pendingExtraPunches for later
                            // reporting, unusedPunches for handing on.
                            pendingExtraPunches.Add(combinedPunches[i]);
                            unusedPunches.Add(combinedPunches[i]);
                        }
                    }
                    // Controls are checked in section order, so missing splits are added after all
                    // punch splits of the section.
                    for (int k = 0; k < freeOrderSectionControls.Length; k++)
                    {
                        // A missing control gets a missing split only if it has no stage name and
                        // is either mandatory or flagged Segment.
                        if (!controlsPunched.Contains(freeOrderSectionControls[k]) && string.IsNullOrEmpty(freeOrderSectionControls[k].StageName) && ((freeOrderSectionControls[k].ControlType & ControlType.Optional) == 0 || (freeOrderSectionControls[k].ControlType & ControlType.Segment) > 0))
                        {
                            CreateSplitForCourseControl(result, null, freeOrderSectionControls[k], repeatCount);
                        }
                    }
                    // Unmatched punches after the last credited match go to the next pass or
                    // section; earlier ones were already reported.
                    return unusedPunches.ToArray();
                }

                /// <summary>
                /// Decides whether a matched punch is credited to this visit of a control. Using it
                /// is only in doubt when the same control master appears again later and a
                /// passed-over punch fits a later control. Example: with section A, B, A and
                /// punches B then A, B is skipped at the first A, A recurs, and B fits the later B,
                /// so a decision point is raised.
                /// </summary>
                private static bool RevisitDecisionUsePunch(ResultWorking result, CourseControl courseControl, int repeatCount, CombinedPunch punch, CourseControl[] futureControls, CombinedPunch[] extraPunches)
                {
                    bool controlRevisited = false;
                    bool extraPunchMatchesFuture = false;
                    foreach (CourseControl futureControl in futureControls)
                    {
                        if (futureControl.ControlMaster == courseControl.ControlMaster)
                        {
                            controlRevisited = true;
                        }
                        foreach (CombinedPunch combinedPunch in extraPunches)
                        {
                            if (PunchMatch(futureControl, combinedPunch))
                            {
                                extraPunchMatchesFuture = true;
                            }
                        }
                    }
                    // With no later visit, or no passed-over punch that a later control could use,
                    // the punch is always credited now.
                    if (!extraPunchMatchesFuture || !controlRevisited)
                    {
                        return true;
                    }
                    // A Lap control never becomes a decision point; its punch is held back for the
                    // later visit.
                    if (courseControl.ControlType.HasFlag(ControlType.Lap))
                    {
                        return false;
                    }
                    // The point is keyed on control, repeat count and punch, and the lookup relies
                    // on RevisitDecisionPoint equality.
                    RevisitDecisionPoint revisitDecisionPoint = new RevisitDecisionPoint(courseControl, repeatCount, punch);
                    if (result.revisitDecisionsToTake.ContainsKey(revisitDecisionPoint))
                    {
                        return result.revisitDecisionsToTake[revisitDecisionPoint];
                    }
                    // An unknown point is recorded and the punch is not used in this run. The
                    // caller then reruns the variant with an explicit decision for it.
                    result.revisitDecisionPointsFound.Add(revisitDecisionPoint);
                    return false;
                }

                /// <summary>
                /// The station must match the control master first. After that, only controls with
                /// a time window can reject a punch, judged on the punch time that CreateMinMax
                /// chooses for this control.
                /// </summary>
                private static bool PunchMatch(CourseControl courseControl, CombinedPunch combinedPunch)
                {
                    if (!courseControl.ControlMaster.ContainsStationCourseMatch(combinedPunch.StationConfig))
                    {
                        return false;
                    }
                    if (!courseControl.BlockPunchesBefore.HasValue && !courseControl.BlockPunchesAfter.HasValue)
                    {
                        return true;
                    }
                    CombinedPunchTime combinedPunchTime = combinedPunch.PunchTime(CombinedPunchMinMax.CreateMinMax(courseControl));
                    if (!combinedPunchTime.Time.HasValue)
                    {
                        // A punch without a time cannot be judged against the window, so it
                        // matches.
                        return true;
                    }
                    bool blocked = false;
                    // Both bounds are exclusive: a punch exactly at BlockPunchesBefore or
                    // BlockPunchesAfter still matches.
                    if (courseControl.BlockPunchesBefore.HasValue && combinedPunchTime.Time.Value < courseControl.BlockPunchesBefore.Value)
                    {
                        blocked = true;
                    }
                    if (courseControl.BlockPunchesAfter.HasValue && combinedPunchTime.Time.Value > courseControl.BlockPunchesAfter.Value)
                    {
                        blocked = true;
                    }
                    return !blocked;
                }

                /// <summary>
                /// This is the callback processors receive for adding splits that are tied to no
                /// control or punch. The adjustment runs before FinaliseSplit, so the total and
                /// processor notifications already include its changes.
                /// </summary>
                private static void CreateSplitForAdjustment(ResultWorking result, string description, bool suppressSplit, AdjustmentDelegate adjustment)
                {
                    SplitWorking splitWorking = NewSplit(result);
                    splitWorking.descriptionForNoControl = description;
                    splitWorking.suppressSplit = suppressSplit;
                    splitWorking.publishedSequence = string.Empty;
                    adjustment(splitWorking);
                    FinaliseSplit(splitWorking);
                }

                private static void CreateSplitForExtraPunch(ResultWorking result, CombinedPunch punch)
                {
                    ControlMaster controlMaster = null;
                    if (punch.StationConfig != null)
                    {
                        // The control master is looked up on the event by station. It stays null
                        // when the punch has no station config.
                        controlMaster = result.CourseVariant.Course.Event.GetControlMasterForStation(punch.StationConfig);
                    }
                    SplitWorking splitWorking = NewSplit(result);
                    splitWorking.punch = punch;
                    splitWorking.controlMaster = controlMaster;
                    // "*" marks a punch that counts for no control on the course.
                    splitWorking.publishedSequence = "*";
                    if (punch != null)
                    {
                        // The time of day comes from the punch time chosen via CreateMinMax for
                        // the looked-up control master.
                        splitWorking.timeOfDay = punch.PunchTime(CombinedPunchMinMax.CreateMinMax(controlMaster, false)).Time;
                    }
                    FinaliseSplit(splitWorking);
                }

                /// <summary>
                /// Returns whether the split ended up invalid. CheckLinearSection uses this to keep
                /// searching for another punch.
                /// </summary>
                private static bool CreateSplitForCourseControl(ResultWorking result, CombinedPunch punch, CourseControl courseControl, int repeatCount)
                {
                    PrecedenceTimeDetails precedenceTimeDetails = CalculatedResult.CalculatePrecedenceTime(result.Entry, courseControl, repeatCount, punch);
                    TimeSpan? elapsed = null;
                    // elapsed stays null without both a start time and a precedence time. Example:
                    // start 10:00:00, precedence time 10:25:00 and 0:03:00 excluded on the last
                    // split give 0:22:00.
                    if (result.StartTime.HasValue && precedenceTimeDetails.Time.HasValue)
                    {
                        elapsed = precedenceTimeDetails.Time.Value - result.StartTime.Value;
                        if (result.splits.Count > 0)
                        {
                            elapsed = elapsed - result.splits[result.splits.Count - 1].TotalExcluded;
                        }
                    }
                    foreach (ResultProcessorBase processor in result.processors)
                    {
                        // BeforePunch runs before NewSplit, so any adjustment split it creates
                        // lands before this control's split. Its excluded time is not part of the
                        // elapsed value already passed.
                        processor.BeforePunch(elapsed, CreateSplitForAdjustment);
                    }
                    SplitWorking splitWorking = NewSplit(result);
                    splitWorking.punch = punch;
                    splitWorking.courseControl = courseControl;
                    splitWorking.activities = courseControl.ActivitiesExcludeBlanks;
                    splitWorking.repeatCount = repeatCount;
                    splitWorking.controlMaster = courseControl.ControlMaster;
                    splitWorking.precedenceDetails = precedenceTimeDetails;
                    splitWorking.timeOfDay = splitWorking.precedenceDetails.Time;
                    // A split whose precedence calculation used no source is marked invalid.
                    if (splitWorking.precedenceDetails.UsedPrecedence == null)
                    {
                        splitWorking.invalid = true;
                    }
                    // Only the first-lap start control sets the start time. This split's own
                    // elapsed value was computed with the previous start time.
                    if (courseControl.Number == CourseControl.StartControlNumber && repeatCount == 0)
                    {
                        result.startTime = splitWorking.timeOfDay;
                    }
                    foreach (ResultProcessorBase processor in result.processors)
                    {
                        // Every processor is asked and any one of them can invalidate the split.
                        // ProcessPunch only runs after all validity checks are done.
                        if (processor.IsInvalid(splitWorking))
                        {
                            splitWorking.invalid = true;
                        }
                    }
                    foreach (ResultProcessorBase processor in result.processors)
                    {
                        processor.ProcessPunch(splitWorking);
                    }
                    // An invalid split that has a punch is published as "*", like an extra punch.
                    if (splitWorking.Invalid && splitWorking.Punch != null)
                    {
                        splitWorking.publishedSequence = "*";
                    }
                    else if (courseControl.Number <= 0 || courseControl.Number >= CourseControl.FinishControlNumber)
                    {
                        // Start and finish style numbers (zero or below, or at or above the finish
                        // number) use the presentation form.
                        splitWorking.publishedSequence = GaldaVio.SiTimingBase.CourseControl.ConvertNumberForPresentation(courseControl.Number);
                    }
                    else if ((courseControl.ControlType & ControlType.FreeOrder) == 0)
                    {
                        splitWorking.publishedSequence = splitWorking.Sequence;
                        // A PublishedNumber resets the free-order counter, so the following
                        // free-order controls continue from it. Example: PublishedNumber 5, then
                        // two valid free-order controls, publish "6" and "7".
                        if (courseControl.PublishedNumber.HasValue)
                        {
                            result.freeOrderSequence = courseControl.PublishedNumber.Value;
                        }
                    }
                    else if (!splitWorking.Invalid)
                    {
                        result.freeOrderSequence++;
                        splitWorking.publishedSequence = result.freeOrderSequence.ToString();
                    }
                    else
                    {
                        // A missing free-order control (invalid, no punch) gets no number and does
                        // not advance the counter.
                        splitWorking.publishedSequence = string.Empty;
                    }
                    // Only valid splits of numbered controls count, and each control is listed
                    // once even across laps.
                    if (!splitWorking.Invalid && courseControl.Number > 0 && courseControl.Number < CourseControl.FinishControlNumber && !result.controlsFound.Contains(courseControl))
                    {
                        result.controlsFound.Add(courseControl);
                    }
                    FinaliseSplit(splitWorking);
                    return splitWorking.Invalid;
                }

                /// <summary>
                /// Each split is chained to the one before it and appended at once, so list order
                /// equals creation order.
                /// </summary>
                private static SplitWorking NewSplit(ResultWorking result)
                {
                    SplitWorking previousSplit = null;
                    if (result.splits.Count > 0)
                    {
                        previousSplit = result.splits[result.splits.Count - 1];
                    }
                    SplitWorking newSplit = new SplitWorking(result, previousSplit);
                    result.splits.Add(newSplit);
                    return newSplit;
                }

                private static void FinaliseSplit(SplitWorking split)
                {
                    // Takes a SplitFinal snapshot of the split for total calculation and processor
                    // notification.
                    SplitFinal currentSplit = new SplitFinal(split.result, split.courseControl, split.punch, split.invalid, split.ElapsedAllowForExcluded, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max), split.FinishTime, split.resultDetails.ToArray(), split.ResultDetailTotals, split.laps);
                    // The base total is FinishTime when present. Otherwise it is the elapsed time
                    // allowing for excluded time on a control split, and the previous course
                    // control's value on splits without a control.
                    TimeSpan? total = split.FinishTime ?? ((split.courseControl != null) ? split.ElapsedAllowForExcluded : split.previousCourseControlElapsedAllowForExcluded);
                    // The basic total is computed first, then each processor may replace it; the
                    // last non-null ModifyTime wins.
                    total = currentSplit.CalculateTotalBasic(total);
                    foreach (ResultProcessorBase processor in split.result.processors)
                    {
                        ModifyTime modifyTime = processor.CalculateTotal(currentSplit);
                        if (modifyTime != null)
                        {
                            total = modifyTime.ModifiedTime;
                        }
                    }
                    // The total is stored before AfterSplitAdded, so processors are notified with
                    // the final value.
                    split.total = total;
                    foreach (ResultProcessorBase processor in split.result.processors)
                    {
                        processor.AfterSplitAdded(currentSplit, total);
                    }
                }
            }
        }
    }
}
