/*
 * Scores punches against a course's complex scoring configuration, using nested result components
 * that each keep their own state for one result across many calls. Compulsory controls count
 * visits as punches arrive, then later add a no-punch line, with an optional bonus or penalty, for
 * each control visited too few times or finished over max. A skills component passes each punch to
 * a multiplier component first, then builds per-type skill levels; later checks test those levels
 * and consume from them, with required values scaled by the current multiplier. Visit-count bands,
 * a speed bonus and the close/max time-window rules add bonus or penalty details. The time-window
 * component expects its settings first, then punches, then AfterAllPunches, then CalcFinalResult.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using System.Diagnostics;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        #region Sub Classes

        private static partial class ResultProcessorContainer
        {
            /// <summary>
            /// Enforces compulsory controls in two phases. AddControlVisit is called as punches are
            /// read and builds up counts. CheckVisited then judges each compulsory control against
            /// those counts. Visits counted after CheckVisited has run for a control are never seen
            /// by that check.
            /// </summary>
            class CompulsoryControlComponent : ResultComponentBase
            {
                /// <summary>
                /// Number of punches seen per course control. A control with no entry has never
                /// been punched, so it is not in the dictionary at all rather than stored with
                /// zero.
                /// </summary>
                private Dictionary<CourseControl, int> controlVisitedCount = new Dictionary<CourseControl, int>();
                /// <summary>
                /// One shared helper that turns the compulsory control's bonus or penalty setting
                /// into a result detail for each missed control.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
                /// <summary>
                /// Bonus or penalty detail recorded for each missed control, so callers can read it
                /// back through GetBonusPenaltyForControl. Entries are added with Add, so calling
                /// CheckVisited twice for the same missed control throws.
                /// </summary>
                private Dictionary<CourseControl, GaldaVio.SiTimingBase.ComplexScoringResult.ResultDetailBase> controlToBonusPenalty = new Dictionary<CourseControl, GaldaVio.SiTimingBase.ComplexScoringResult.ResultDetailBase>();

                /// <summary>
                /// Adds a no-punch line when the control is enforced for this entry and either its
                /// visit count is below MinVisits or the finish is over max. The line gets notes
                /// explaining the reason, plus any configured bonus or penalty. When the control is
                /// enforced and passes, nothing is added.
                /// </summary>
                public void CheckVisited(ComplexScoringResult result, CourseControl control, CompulsoryControl compulsoryControl)
                {
                    // Starts as enforced. Only a successful category lookup that finds no matching
                    // category turns enforcement off.
                    bool checkControl = true;
                    string requirementNote = null;
                    // When the category cannot be determined (pending entry, no category type,
                    // blank category), the control stays enforced and the reason is carried as a
                    // note on any line produced.
                    if (compulsoryControl.AppliesToCategory != null && compulsoryControl.AppliesToCategory.Length > 0)
                    {
                        if (result.entryConcrete == null)
                        {
                            requirementNote = "Cannot do AppliesToCategory for pending entry!";
                        }
                        else if (result.course.Event.CombinedEvent.CategoryType == null)
                        {
                            requirementNote = "No category type!";
                        }
                        else if (string.IsNullOrEmpty(result.entryConcrete.Entry.Category))
                        {
                            requirementNote = "No " + result.course.Event.CombinedEvent.CategoryType.Label +
                                              " specified!";
                        }
                        else
                        {
                            // A known category switches enforcement off unless one of the allowed
                            // categories matches it. The comparison ignores case, so "Junior"
                            // matches "junior".
                            checkControl = false;
                            foreach (string allowedCategory in compulsoryControl.AppliesToCategory)
                            {
                                if (result.entryConcrete.Entry.Category.ToLower() == allowedCategory.ToLower())
                                {
                                    checkControl = true;
                                }
                            }
                        }
                    }
                    if (checkControl)
                    {
                        // Over max needs all of these: the control opts in, time settings exist
                        // with a Max, and the result has a finish time later than that Max. If any
                        // is missing, this is false.
                        bool overMax = compulsoryControl.MissedIfFinishOverMax &&
                                       result.course.ComplexScoringConfig.RalriTroSettings != null &&
                                       result.course.ComplexScoringConfig.RalriTroSettings.Max.HasValue &&
                                       result.finishTime.HasValue &&
                                       (result.finishTime.Value >
                                        result.course.ComplexScoringConfig.RalriTroSettings.Max.Value);

                        // A control never punched fails even when MinVisits is 0, because it is
                        // absent from the count dictionary.
                        bool valid = controlVisitedCount.ContainsKey(control) &&
                                     (controlVisitedCount[control] >= compulsoryControl.MinVisits);

                        if (!valid || overMax)
                        {
                            ResultLine noPunchLine = new ResultLine(result, null, false);
                            noPunchLine.DescriptionForNoPunch = result.course.Event.ControlNamingModel.CourseControlNameShort(control);
                            if (!string.IsNullOrEmpty(requirementNote))
                            {
                                noPunchLine.AddNote(requirementNote);
                            }

                            // At this point valid being true can only mean overMax was true.
                            // Otherwise this block is not reached.
                            if (valid) //it must be invalid due to finish over max
                            {
                                noPunchLine.AddNote("Over max");
                            }
                            else if (!valid && compulsoryControl.MinVisits != 0)
                            {
                                // Picks the note wording from MinVisits. For example, MinVisits 3
                                // with 2 visits gives "Visited less than 3 times".
                                if (compulsoryControl.MinVisits == 1)
                                {
                                    noPunchLine.AddNote("Not visited");
                                }
                                else
                                {
                                    noPunchLine.AddNote("Visited less than " + compulsoryControl.MinVisits +
                                                        " times");
                                }
                            }
                            else
                            {
                                // Reached when the control was never punched and MinVisits is 0.
                                noPunchLine.AddNote("Not visited");
                            }

                            if (compulsoryControl.BonusPenaltyTimeOrPoints != null)
                            {
                                // The bonus or penalty is computed against the no-punch line
                                // before that line is added to the result, and it is stored per
                                // control for later lookup.
                                controlToBonusPenalty.Add(
                                    control,
                                    bonusPenaltyComponent.ProcessPunch(
                                        result,
                                        noPunchLine,
                                        control,
                                        compulsoryControl.BonusPenaltyTimeOrPoints));
                            }

                            result.AddLine(noPunchLine);
                        }
                    }
                }

                /// <summary>
                /// Called for each punch of a course control. The first punch stores 1 and later
                /// punches increment it, so three punches give a count of 3.
                /// </summary>
                public void AddControlVisit(CourseControl control)
                {
                    if (!controlVisitedCount.ContainsKey(control))
                    {
                        controlVisitedCount.Add(control, 1);
                    }
                    else
                    {
                        controlVisitedCount[control] += 1;
                    }
                }

                /// <summary>
                /// Returns the detail recorded when CheckVisited produced a missed-control line for
                /// this control. Returns null if the control passed, was not enforced, had no bonus
                /// or penalty, or has not been checked yet.
                /// </summary>
                public ComplexScoringResult.ResultDetailBase GetBonusPenaltyForControl(CourseControl control)
                {
                    if (controlToBonusPenalty.ContainsKey(control))
                    {
                        return controlToBonusPenalty[control];
                    }
                    return null;
                }
            }

            /// <summary>
            /// Keeps numbered multipliers for one result. A number configured with count ranges
            /// takes its value from how many distinct counting controls have been visited. Any
            /// other number keeps a value that defaults, direct multiplier controls and open time
            /// bands set or add to as punches arrive.
            /// </summary>
            private class MultiplierControlComponent : ResultComponentBase
            {
                private OpenBandResultComponent openBandResultComponent = new OpenBandResultComponent();

                /// <summary>
                /// Current value per multiplier number for numbers set directly. It is seeded from
                /// the course defaults in the constructor.
                /// </summary>
                private Dictionary<int, decimal> multipliers = new Dictionary<int, decimal>();
                /// <summary>
                /// Open-band time recorded under each time set number by a time-set control.
                /// Time-band controls can read it later. A recorded value may itself be null.
                /// </summary>
                private Dictionary<int, TimeSpan?> timeSetNumbers = new Dictionary<int, TimeSpan?>();
                /// <summary>
                /// Count ranges per multiplier number, taken from configuration. Each number here
                /// also has a visited list in the next dictionary, so lookups by that number do not
                /// throw.
                /// </summary>
                private Dictionary<int, MultiplierCountRange[]> multiplierCountRangeLookup = new Dictionary<int, MultiplierCountRange[]>();
                /// <summary>
                /// Distinct controls visited for each count-based multiplier number. The size of
                /// the list selects the range.
                /// </summary>
                private Dictionary<int, List<CourseControl>> multiplierCountControlsVisited = new Dictionary<int, List<CourseControl>>();

                /// <summary>
                /// Seeds the default multipliers and the count-range tables from the course
                /// configuration. Adding two count-range entries with the same multiplier number
                /// would throw from Dictionary.Add.
                /// </summary>
                public MultiplierControlComponent(ComplexScoringResult result)
                {
                    if (result.course.ComplexScoringConfig.MultiplierDefaults != null)
                    {
                        foreach (MultiplierControl multControl in result.course.ComplexScoringConfig.MultiplierDefaults.MultiplierControl)
                        {
                            SetMultiplier(multControl);
                        }
                    }
                    if (result.course.ComplexScoringConfig.MultiplierCountRanges != null)
                    {
                        foreach (MultiplierCountRanges multiplierRange in result.course.ComplexScoringConfig.MultiplierCountRanges)
                        {
                            multiplierCountRangeLookup.Add(multiplierRange.MultiplierNumber, multiplierRange.MultiplierCountRange);
                            multiplierCountControlsVisited.Add(multiplierRange.MultiplierNumber, new List<CourseControl>());
                        }
                    }
                }

                /// <summary>
                /// Applies a punched control's multiplier settings in a fixed order: direct
                /// multiplier, then time bands, then recording a time set, then count. Because the
                /// time set is recorded after the bands are read, a control that both records and
                /// reads the same set number reads the earlier stored time.
                /// </summary>
                public void ProcessPunch(ResultLine line, CourseControl control, TimeSpan? openBandTime)
                {
                    if (control.ComplexScoringConfig.MultiplierControl != null)
                    {
                        SetMultiplier(control.ComplexScoringConfig.MultiplierControl);
                        ReportMultiplier(line, control.ComplexScoringConfig.MultiplierControl.MultiplierNumber);
                    }
                    if (control.ComplexScoringConfig.MultiplierTimeBands != null)
                    {
                        TimeSpan? timeToUse;
                        // With no time set number, the band is judged on this punch's own
                        // open-band time. With a number, it is judged on the time stored earlier
                        // by a time-set control. If no such time has been stored, no band applies.
                        if (!control.ComplexScoringConfig.MultiplierTimeBands.TimeSetNumber.HasValue)
                        {
                            timeToUse = openBandTime;
                        }
                        else if (!timeSetNumbers.ContainsKey(control.ComplexScoringConfig.MultiplierTimeBands.TimeSetNumber.Value))
                        {
                            //no time set yet for that number
                            timeToUse = null;
                        }
                        else
                        {
                            timeToUse = timeSetNumbers[control.ComplexScoringConfig.MultiplierTimeBands.TimeSetNumber.Value];
                        }

                        if (timeToUse.HasValue)
                        {
                            //Loop and check the times against the bands
                            foreach (var multiplierTimeBand in control.ComplexScoringConfig.MultiplierTimeBands.MultiplierTimeBand)
                            {
                                // Every band that is open applies in turn. With non-additive
                                // multipliers the last open band wins, and each open band adds its
                                // own "Multiplier" note.
                                if (openBandResultComponent.IsOpen(multiplierTimeBand.OpenBand, timeToUse.Value, timeToUse.Value))
                                {
                                    //is open - so set to the value
                                    SetMultiplier(multiplierTimeBand.MultiplierControl);
                                    ReportMultiplier(line, multiplierTimeBand.MultiplierControl.MultiplierNumber);
                                }
                            }
                        }
                    }
                    if (control.ComplexScoringConfig.MultiplierTimeBandTimeSet != null)
                    {
                        //this is all we need to do
                        if (timeSetNumbers.ContainsKey(control.ComplexScoringConfig.MultiplierTimeBandTimeSet.TimeSetNumber))
                        {
                            // A later time-set control with the same number overwrites the stored
                            // time, so the most recent one is what time-band controls read.
                            timeSetNumbers[control.ComplexScoringConfig.MultiplierTimeBandTimeSet.TimeSetNumber] = openBandTime;
                        }
                        else
                        {
                            timeSetNumbers.Add(control.ComplexScoringConfig.MultiplierTimeBandTimeSet.TimeSetNumber, openBandTime);
                        }
                    }
                    if (control.ComplexScoringConfig.MultiplierCountControl != null)
                    {
                        // Count controls whose multiplier number has no configured ranges are
                        // ignored without any note.
                        if (multiplierCountControlsVisited.ContainsKey(control.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber))
                        {
                            // Only the first visit to each control raises the count. A repeat
                            // visit adds a note and leaves the multiplier unchanged.
                            if (multiplierCountControlsVisited[control.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber].Contains(control))
                            {
                                line.AddNote("Visited before");
                            }
                            else
                            {
                                multiplierCountControlsVisited[control.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber].Add(control);
                                ReportMultiplier(line, control.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber);
                            }
                        }
                    }
                }

                private void SetMultiplier(MultiplierControl multiplierControl)
                {
                    SetMultiplier(multiplierControl.MultiplierNumber, multiplierControl.MultiplierValue, multiplierControl.IsAddtional);
                }

                /// <summary>
                /// The first value for a number is stored as given, even when it is marked
                /// additional. Later additional values are added, and non-additional ones replace.
                /// For example, 2 followed by additional 0.5 gives 2.5, and a later non-additional
                /// 1 resets it to 1.
                /// </summary>
                public void SetMultiplier(int multiplierNumber, decimal multiplierValue, bool isAdditional)
                {
                    if (!multipliers.ContainsKey(multiplierNumber))
                    {
                        multipliers.Add(multiplierNumber, multiplierValue);
                    }
                    else if (isAdditional)
                    {
                        multipliers[multiplierNumber] += multiplierValue;
                    }
                    else
                    {
                        multipliers[multiplierNumber] = multiplierValue;
                    }
                }

                /// <summary>
                /// Notes the effective multiplier as returned by GetMultiplier. For count-based
                /// numbers this is the range value, not any value set directly.
                /// </summary>
                public void ReportMultiplier(ResultLine line, int multiplierNumber)
                {
                    line.AddNote("Multiplier: " + GetMultiplier(multiplierNumber));
                }

                /// <summary>
                /// Count ranges take precedence over directly set values for the same number. A
                /// number that is unknown to both gives 0.
                /// </summary>
                public decimal GetMultiplier(int multiplierNumber)
                {
                    if (multiplierCountControlsVisited.ContainsKey(multiplierNumber))
                    {
                        return GetMultiplierFromRange(multiplierCountRangeLookup[multiplierNumber], multiplierCountControlsVisited[multiplierNumber].Count);
                    }
                    if (multipliers.ContainsKey(multiplierNumber))
                    {
                        return multipliers[multiplierNumber];
                    }
                    return 0;
                }

                /// <summary>
                /// The first range whose inclusive From..To contains the amount wins. For example,
                /// ranges 1–2 at 1.5 and 3–5 at 2 give 2 for 4 visits, and 0 for 6 visits or for no
                /// visits at all.
                /// </summary>
                public static decimal GetMultiplierFromRange(MultiplierCountRange[] ranges, decimal amount)
                {
                    foreach (MultiplierCountRange multiplierCountRange in ranges)
                    {
                        if (multiplierCountRange.From <= amount && multiplierCountRange.To >= amount)
                        {
                            return multiplierCountRange.MultiplierValue;
                        }
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Tracks skill levels per skill type for one result. Skills controls add or replace
            /// levels. Skills checks compare the level left after consumption with a required
            /// value, which may be scaled by a multiplier, and may consume it on success. Every
            /// punch also goes through the owned multiplier component.
            /// </summary>
            private class SkillsResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Owned multiplier state. It is used both for the per-punch multiplier notes and
                /// to scale required skill values.
                /// </summary>
                private MultiplierControlComponent multiplierControlComponent;

                /// <summary>
                /// Distinct skills controls visited since the last reset, used to reject repeat
                /// visits when revisits are not allowed.
                /// </summary>
                private List<CourseControl> skillsControlsVisited = new List<CourseControl>();
                /// <summary>
                /// Total level earned per skill type. It always has the same keys as
                /// skillsLevelConsumed: both are added together and cleared together, so indexing
                /// one with a key from the other is safe.
                /// </summary>
                private Dictionary<string, int> skillsLevel = new Dictionary<string, int>();
                /// <summary>
                /// Amount already consumed per skill type. The level still available is the earned
                /// level minus this value.
                /// </summary>
                private Dictionary<string, int> skillsLevelConsumed = new Dictionary<string, int>();

                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                public SkillsResultComponent(ComplexScoringResult result)
                {
                    multiplierControlComponent = new MultiplierControlComponent(result);
                }

                /// <summary>
                /// The multiplier is updated before the skills control is applied, so multiplier
                /// notes come before skill-level notes on the line.
                /// </summary>
                public void ProcessPunch(ResultLine line, CourseControl control, TimeSpan? multiplierOpenBandTime)
                {
                    multiplierControlComponent.ProcessPunch(line, control, multiplierOpenBandTime);

                    if (control.ComplexScoringConfig.SkillsControl != null)
                    {
                        ProcessSkillsControl(line, control, control.ComplexScoringConfig.SkillsControl);
                    }
                }

                /// <summary>
                /// Meant to be called before ProcessSkillsControl for the same punch. After that
                /// call the control is in the visited list, and every later check would report it
                /// as visited before.
                /// </summary>
                public bool SkillsControlIsInvalid(
                    ResultLine line,
                    CourseControl control,
                    SkillsControl skillsControl)
                {
                    bool punchInvalid = false;
                    if (!skillsControl.AllowRevisit && skillsControlsVisited.Contains(control))
                    {
                        line.AddNote("Visited before");
                        punchInvalid = true;
                    }
                    return punchInvalid;
                }

                public void ProcessSkillsControl(
                    ResultLine line,
                    CourseControl control,
                    SkillsControl skillsControl)
                {
                    // A revisit that is allowed adds its skill values again, but the control is
                    // listed only once.
                    if (!skillsControlsVisited.Contains(control))
                    {
                        skillsControlsVisited.Add(control);
                    }
                    foreach (SkillsLevelValue skillsLevelValue in skillsControl.SkillsLevelValue)
                    {
                        // The first value seen for a type creates it with zero consumed. Later
                        // values replace or add, depending on ReplacePreviousSkillLevel. For
                        // example, 3 then 2 gives 5 when adding and 2 when replacing.
                        if (!skillsLevel.ContainsKey(skillsLevelValue.Type))
                        {
                            skillsLevel.Add(skillsLevelValue.Type, skillsLevelValue.Value);
                            skillsLevelConsumed.Add(skillsLevelValue.Type, 0);
                        }
                        else if (skillsControl.ReplacePreviousSkillLevel)
                        {
                            skillsLevel[skillsLevelValue.Type] = skillsLevelValue.Value;
                        }
                        else
                        {
                            skillsLevel[skillsLevelValue.Type] += skillsLevelValue.Value;
                        }

                        // This output shows the earned level without subtracting consumption.
                        if (skillsControl.SkillsLevelOutput != null)
                        {
                            DoSkillsLevelOutput(line, skillsLevelValue.Type, skillsControl.SkillsLevelOutput, false);
                        }
                    }
                }

                /// <summary>
                /// Passes only if every required type has enough unconsumed level. For example, 5
                /// earned with 2 consumed leaves 3. That passes a requirement of 3, but fails it
                /// when MustBeGreaterThan is set. A type never earned counts as 0. With no
                /// requirements the check passes.
                /// </summary>
                private bool CheckSkills(SkillsCheck skillsCheck)
                {
                    bool valid = true;
                    //Now check the skill counts etc
                    if (skillsCheck.SkillsLevelRequired != null)
                    {
                        foreach (SkillsLevelRequired controlCheck in skillsCheck.SkillsLevelRequired)
                        {
                            int valueRequired = SkillsValueRequiredIncMultiplier(controlCheck);

                            int currentValue = 0;
                            if (skillsLevel.ContainsKey(controlCheck.SkillsLevelValue.Type))
                            {
                                currentValue = skillsLevel[controlCheck.SkillsLevelValue.Type] -
                                               skillsLevelConsumed[controlCheck.SkillsLevelValue.Type];
                            }
                            if ((currentValue < valueRequired) ||
                                ((currentValue == valueRequired) && skillsCheck.MustBeGreaterThan))
                            {
                                valid = false;
                            }
                        }
                    }
                    return valid;
                }

                /// <summary>
                /// Runs the failure branch only. The punch is marked invalid only when the check
                /// fails, a Fail block exists, and that block asks for it. A failing check with no
                /// Fail block leaves the punch valid.
                /// </summary>
                public bool SkillsCheckIsInvalid(ComplexScoringResult result, ResultLine line, CourseControl control, SkillsCheck skillsCheck)
                {
                    bool punchInvalid = false;
                    if (!CheckSkills(skillsCheck) && skillsCheck.Fail != null)
                    {
                        if (!string.IsNullOrEmpty(skillsCheck.Fail.Note))
                        {
                            line.AddNote(skillsCheck.Fail.Note);
                        }
                        if (skillsCheck.Fail.PunchInvalid)
                        {
                            punchInvalid = true;
                        }
                        if (skillsCheck.Fail.SkillsCheckResult != null)
                        {
                            ProcessSkillsCheckResult(result, line, control, skillsCheck.Fail.SkillsCheckResult);
                        }
                    }
                    return punchInvalid;
                }

                /// <summary>
                /// On success (the punch is valid and the check passes), this adds the success
                /// notes and results and then consumes the required amounts. The check is evaluated
                /// again here, on the state as it stands now. ResetAfter clears all skill state
                /// whether or not the check succeeded.
                /// </summary>
                public void ProcessSkillsCheck(
                    ComplexScoringResult result,
                    ResultLine line,
                    CourseControl control,
                    SkillsCheck skillsCheck,
                    bool punchInvalid)
                {
                    if (!punchInvalid && CheckSkills(skillsCheck))
                    {
                        //No problem so can consume
                        if (skillsCheck.Success != null)
                        {
                            if (!string.IsNullOrEmpty(skillsCheck.Success.Note))
                            {
                                line.AddNote(skillsCheck.Success.Note);
                            }
                            if (skillsCheck.Success.SkillsCheckResult != null)
                            {
                                ProcessSkillsCheckResult(result, line, control, skillsCheck.Success.SkillsCheckResult);
                            }
                            if (skillsCheck.Success.SkillsCheckResultTotalSkillLevel != null)
                            {
                                ProcessSkillsCheckResultTotalSkillLevel(result, line, control, skillsCheck.Success.SkillsCheckResultTotalSkillLevel);
                            }
                        }
                        if (skillsCheck.SkillsLevelRequired != null)
                        {
                            foreach (SkillsLevelRequired controlCheck in skillsCheck.SkillsLevelRequired)
                            {
                                // Consumes the same scaled amount that CheckSkills required. For
                                // example, a requirement of 3 with multiplier 1.5 consumes 5.
                                if (controlCheck.SkillsConsume != null &&
                                    skillsLevelConsumed.ContainsKey(controlCheck.SkillsLevelValue.Type))
                                {
                                    // A type never earned has nothing to consume, which can only
                                    // happen when the required value is 0 or less.
                                    skillsLevelConsumed[controlCheck.SkillsLevelValue.Type] +=
                                        SkillsValueRequiredIncMultiplier(controlCheck);
                                    if (controlCheck.SkillsConsume.SkillsLevelOutput != null)
                                    {
                                        DoSkillsLevelOutput(
                                            line,
                                            controlCheck.SkillsLevelValue.Type,
                                            controlCheck.SkillsConsume.SkillsLevelOutput, true);
                                    }
                                }
                            }
                        }
                    }

                    // Resetting also clears the visited list, so controls that could not be
                    // revisited before can be used again.
                    if (skillsCheck.ResetAfter)
                    {
                        skillsControlsVisited.Clear();
                        skillsLevel.Clear();
                        skillsLevelConsumed.Clear();
                    }
                }

                /// <summary>
                /// Resets consumption for the listed types only. Types never earned are skipped, so
                /// the keys in the two dictionaries stay in line.
                /// </summary>
                public void ProcessSkillsLevelConsumptionReset(SkillsLevelConsumptionReset[] skillsLevelConsumptionReset)
                {
                    foreach (SkillsLevelConsumptionReset reset in skillsLevelConsumptionReset)
                    {
                        if (skillsLevelConsumed.ContainsKey(reset.Type))
                        {
                            skillsLevelConsumed[reset.Type] = 0;
                        }
                    }
                }

                /// <summary>
                /// Sums the earned levels of all types, ignoring consumption. Every band whose
                /// inclusive From..To contains that sum applies its result. For example, levels 4
                /// and 3 give 7, which falls in both 5–10 and 7–7. Results that produce no detail
                /// are left out of the returned total.
                /// </summary>
                public ResultDetailTotal ProcessSkillsCheckResultTotalSkillLevel(ComplexScoringResult result, ResultLine line, CourseControl control,
                    SkillsCheckResultTotalSkillLevel[] skillsCheckResultTotalSkillLevels)
                {
                    int total = 0;
                    foreach (int val in skillsLevel.Values)
                    {
                        total += val;
                    }

                    List<ResultDetailBase> res = new List<ResultDetailBase>();

                    foreach (SkillsCheckResultTotalSkillLevel skillTotalResult in skillsCheckResultTotalSkillLevels)
                    {
                        if (total >= skillTotalResult.TotalSkillsFrom && total <= skillTotalResult.TotalSkillsTo)
                        {
                            ResultDetailBase detail = ProcessSkillsCheckResult(result, line, control, skillTotalResult.SkillsCheckResult);
                            if (detail != null)
                            {
                                res.Add(detail);
                            }
                        }
                    }
                    return new ResultDetailTotal(result, res.ToArray());
                }

                /// <summary>
                /// Scales the required value by the named multiplier and rounds halves away from
                /// zero. For example, 3 × 1.5 = 4.5 gives 5. A multiplier number that is unknown
                /// gives 0, so the requirement becomes 0.
                /// </summary>
                private int SkillsValueRequiredIncMultiplier(SkillsLevelRequired skillControlCheck)
                {
                    int value = skillControlCheck.SkillsLevelValue.Value;
                    if (skillControlCheck.UseMultiplierNumber.HasValue)
                    {
                        value = (int)Math.Round(multiplierControlComponent.GetMultiplier(skillControlCheck.UseMultiplierNumber.Value) * value, MidpointRounding.AwayFromZero);
                    }
                    return value;
                }

                /// <summary>
                /// Adds one note per output entry, either for the given type or for the total over
                /// all types. Consumption is subtracted only when it is asked for. Indexing by type
                /// needs that type to exist, which holds for both callers: one has just added it
                /// and the other has checked consumed first.
                /// </summary>
                private void DoSkillsLevelOutput(ResultLine line, string skillsLevelType, SkillsLevelOutput[] output, bool showLevelAllowingForConsumption)
                {
                    foreach (SkillsLevelOutput levelOutput in output)
                    {
                        int value;
                        if (levelOutput.OverallTotal)
                        {
                            value = 0;
                            foreach (string key in skillsLevel.Keys)
                            {
                                value += skillsLevel[key];
                                if (showLevelAllowingForConsumption)
                                {
                                    value -= skillsLevelConsumed[key];
                                }
                            }
                        }
                        else
                        {
                            value = skillsLevel[skillsLevelType];
                            if (showLevelAllowingForConsumption)
                            {
                                value -= skillsLevelConsumed[skillsLevelType];
                            }
                        }

                        // A null pre-label becomes empty, so the note is just the number.
                        // UseTypeAsPreLabel replaces any configured label with the type name, such
                        // as "Map5".
                        string prelabel = (levelOutput.PreLabel) ?? string.Empty;
                        if (levelOutput.UseTypeAsPreLabel)
                        {
                            prelabel = skillsLevelType;
                        }

                        line.AddNote(prelabel + value);
                    }
                }

                /// <summary>
                /// Returns null when there is no result or when it carries no bonus or penalty.
                /// Otherwise it returns the detail made from the bonus or penalty.
                /// </summary>
                private ResultDetailTotal ProcessSkillsCheckResult(ComplexScoringResult result, ResultLine line, CourseControl control, SkillsCheckResult skillsCheckResult)
                {
                    ResultDetailTotal detail = null;
                    if (skillsCheckResult != null)
                    {
                        if (!string.IsNullOrEmpty(skillsCheckResult.Note))
                        {
                            line.AddNote(skillsCheckResult.Note);
                        }
                        if (skillsCheckResult.BonusPenaltyTimeOrPoints != null)
                        {
                            detail = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(result, line, control,
                                                                          skillsCheckResult.BonusPenaltyTimeOrPoints);
                        }
                    }
                    return detail;
                }
            }

            /// <summary>
            /// Turns a visit count into outcomes using inclusive bands.
            /// </summary>
            class NumberOfVisitsResultComponent : ResultComponentBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyControlComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// Every band that contains numberVisited applies, not just the first. With no
                /// target line, each matching band becomes its own no-punch line that is added to
                /// the result. With a target line, each band only adds a note to it. The default
                /// description reads like "Visited 3 controls" when name is "controls". Matching
                /// bands without a bonus or penalty add no detail to the total.
                /// </summary>
                public ResultDetailTotal ProcessNumberOfVisits(ComplexScoringResult result, NumberOfVisits[] numberOfVisits, int numberVisited, string name, ResultLine lineToAddTo = null)
                {
                    List<ResultDetailTotal> resultsFound = new List<ResultDetailTotal>();

                    foreach (NumberOfVisits visits in numberOfVisits)
                    {
                        if (numberVisited >= visits.VisitFrom && numberVisited <= visits.VisitTo)
                        {
                            //Found one
                            string description;
                            if (!string.IsNullOrEmpty(visits.Description))
                            {
                                description = visits.Description;
                            }
                            else
                            {
                                description = "Visited " + numberVisited + " " + name;
                            }
                            ResultLine line;
                            if (lineToAddTo == null)
                            {
                                line = new ResultLine(result, null, false);
                                line.DescriptionForNoPunch = description;
                            }
                            else
                            {
                                line = lineToAddTo;
                                line.AddNote(description);
                            }
                            if (visits.BonusPenaltyTimeOrPoints != null)
                            {
                                // The bonus or penalty is computed before a new line is added to
                                // the result, and no control is passed because the outcome comes
                                // from a count rather than a punch.
                                resultsFound.Add(bonusPenaltyControlComponent.ProcessPunch(result, line, null,
                                                                     visits.BonusPenaltyTimeOrPoints));
                            }

                            if (lineToAddTo == null)
                            {
                                result.AddLine(line);
                            }
                        }
                    }
                    return new ResultDetailTotal(result, resultsFound.ToArray());
                }
            }

            /// <summary>
            /// Gives a bonus that shrinks linearly with time taken once a grace period has passed.
            /// </summary>
            class SpeedBonusComponent : ResultComponentBase
            {
                public ResultDetail Process(
                    ComplexScoringResult result,
                    ResultLine line,
                    SpeedBonus speedBonus,
                    TimeSpan timeTaken)
                {
                    // The detail is always returned. When the time taken, after grace, reaches or
                    // exceeds the bonus period, it holds no bonus.
                    ResultDetail resultDetail = new ResultDetail(result, line);

                    TimeSpan timeTakenAdjustedForGrace = timeTaken - speedBonus.GracePeriod;

                    // Taking less than the grace period counts as zero, which gives the full
                    // MaxBonusTime.
                    if (timeTakenAdjustedForGrace < TimeSpan.Zero)
                    {
                        timeTakenAdjustedForGrace = TimeSpan.Zero;
                    }

                    // For example, grace 30s, period 60s, max 20s and 60s taken: 30s left after
                    // grace gives 20 × (60 − 30) / 60 = 10s. A zero period never reaches the
                    // division, because a time of zero or more is never below zero.
                    if (timeTakenAdjustedForGrace < speedBonus.BonusPeriod)
                    {
                        resultDetail.AddBonusTime(TimeSpan.FromSeconds(speedBonus.MaxBonusTime.TotalSeconds *
                                                                       (speedBonus.BonusPeriod -
                                                                        timeTakenAdjustedForGrace).TotalSeconds /
                                                                       speedBonus.BonusPeriod.TotalSeconds));
                    }
                    return resultDetail;
                }
            }

            private partial class RalriTroResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Time-window settings for the course. While null, every method here does nothing.
                /// </summary>
                private RalriTroSettings settings;

                bool lostAllBonus = false;
                /// <summary>
                /// Penalty over close already applied. Each later finish punch adds only the
                /// difference, so the total applied matches the latest calculation instead of
                /// adding up again.
                /// </summary>
                private TimeSpan finishPenalty = TimeSpan.Zero;

                public void ChangeSettings(RalriTroSettings settings)
                {
                    this.settings = settings;
                }

                /// <summary>
                /// Judges whether a punch falls outside the open window. It is after close when the
                /// result has a start time and the punch is later than Close. It is before start
                /// when the punch time is negative. The course-wide setting applies unless the
                /// control overrides it. Both checks can add notes to the same line.
                /// </summary>
                public bool IsInvalid(ComplexScoringResult result, ResultLine line, CourseControl control, TimeSpan? punchTime)
                {
                    bool punchInvalid = false;
                    if (settings != null && punchTime.HasValue)
                    {

                        // The control-specific setting is applied after the finish rule, so a
                        // control override can still shut the finish at close.
                        if (result.startTime.HasValue && punchTime > settings.Close)
                        {
                            bool shutAtClose = settings.ControlsShutAtClose;
                            //override for finish
                            if (control.Number >= 1000)
                            {
                                shutAtClose = false;
                            }
                            //See if overridden in control
                            if (
                                control.ComplexScoringConfig.RalriTroControl != null)
                            {
                                if (
                                    control.ComplexScoringConfig.RalriTroControl.ShutAtClose.
                                        HasValue)
                                {
                                    shutAtClose =
                                        control.ComplexScoringConfig.RalriTroControl.ShutAtClose.Value;
                                }
                            }

                            if (shutAtClose)
                            {
                                line.AddNote("After close");
                                punchInvalid = true;
                            }
                        }
                        if (punchTime < TimeSpan.Zero)
                        {
                            bool openAtStart = settings.ControlsOpenAtStart;
                            //override for start
                            if (control.Number <= 0)
                            {
                                openAtStart = false;
                            }
                            //See if overridden in control
                            if (
                                control.ComplexScoringConfig.RalriTroControl != null)
                            {
                                if (
                                    control.ComplexScoringConfig.RalriTroControl.OpenAtStart.
                                        HasValue)
                                {
                                    openAtStart =
                                        control.ComplexScoringConfig.RalriTroControl.OpenAtStart.Value;
                                }
                            }

                            if (openAtStart)
                            {
                                line.AddNote("Before start");
                                punchInvalid = true;
                            }
                        }
                    }
                    return punchInvalid;
                }

                /// <summary>
                /// Only finish controls are affected, and only when the result's finish time is
                /// after Close and a penalty factor is set. The invalid flag is not used.
                /// </summary>
                public void ProcessPunch(
                    ComplexScoringResult result,
                    ResultLine line,
                    TeamPunch punch,
                    bool invalid)
                {
                    if (settings != null)
                    {
                        // Penalty Over Close
                        if (settings != null && punch.Control.ComplexScoringConfig.FinishControl != null)
                        {
                            if (result.finishTime.HasValue)
                            {
                                //Calculate any penalties over max
                                if (result.finishTime.Value > settings.Close && settings.PenaltyFactorOverClose != 0)
                                {
                                    // With NoPenaltyOverMax set, a finish beyond Max gets no close
                                    // penalty here. Without a Max, the penalty always applies.
                                    if (!settings.NoPenaltyOverMax ||
                                        !settings.Max.HasValue || result.finishTime.Value <= settings.Max.Value)
                                    {
                                        // The penalty is proportional to the overrun. For example,
                                        // finishing 10 minutes after close with a factor of 2
                                        // gives 20 minutes.
                                        TimeSpan newTimes = TimeSpan.FromSeconds(
                                        (result.finishTime.Value - settings.Close).TotalSeconds * settings.PenaltyFactorOverClose);

                                        ResultDetail penaltyTime = new ResultDetail(result, line);
                                        penaltyTime.AddPenaltyTime(newTimes - finishPenalty);
                                        finishPenalty = newTimes;
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Runs only when settings and course time settings are both present. It first
                /// removes all bonus when the finish is over Max and the setting asks for it, and
                /// then caps any bonus that is left. After all bonus has been lost the running
                /// bonus is zero, so the cap step is skipped unless the cap is negative.
                /// </summary>
                public void AfterAllPunches(ComplexScoringResult result)
                {
                    if (settings != null && result.course.ComplexScoringConfig.TimeSettings != null)
                    {
                        TimeSpan? bonusTime = result.ResultDetailTotals.TimeBonus;

                        if (result.finishTime.HasValue && settings.Max.HasValue && result.finishTime.Value > settings.Max.Value && settings.LoseAllBonusOverMax)
                        {
                            ResultLine line = new ResultLine(result, null, false);
                            line.DescriptionForNoPunch = "Over Max";
                            line.AddNote("All bonuses lost");
                            ResultDetail penalty = new ResultDetail(result, line);
                            //if there's a pre-existing bonus, remove it!
                            if (bonusTime.HasValue)
                            {
                                // Adds a negative bonus equal to the bonus built up so far, which
                                // brings the running total to zero before LoseAllBonus is
                                // recorded.
                                penalty.AddBonusTime(-bonusTime.Value);
                                bonusTime = TimeSpan.Zero;
                            }
                            penalty.LoseAllBonus();

                            result.AddLine(line);
                            lostAllBonus = true;
                        }

                        // For example, a 10-minute bonus with a 6-minute cap adds −4 minutes,
                        // leaving 6.
                        if (settings.BonusTimeCap != null && bonusTime.HasValue && bonusTime.Value > settings.BonusTimeCap.Cap)
                        {
                            // reduce the overall bonus down to the cap
                            ResultLine removalLine = new ResultLine(result, null, false);
                            removalLine.DescriptionForNoPunch = "Bonus Cap";
                            ResultDetail removeBonus = new ResultDetail(result, removalLine);
                            removeBonus.AddBonusTime(settings.BonusTimeCap.Cap - bonusTime.Value);
                            bonusTime = settings.BonusTimeCap.Cap;
                            // Only when the bonus was capped does finishing before close earn
                            // extra bonus. For example, finishing 5 minutes early with a
                            // multiplier of 0.5 adds 2.5 minutes on the same line.
                            if (result.finishTime.HasValue)
                            {
                                //apply BonusFinishEarlyTimeMultiplier if needed
                                double bonusSecondsToContinue = (settings.Close - result.finishTime.Value).TotalSeconds;
                                if (bonusSecondsToContinue > 0)
                                {
                                    TimeSpan extraBonus = TimeSpan.FromSeconds(bonusSecondsToContinue * settings.BonusTimeCap.FinishEarlyTimeBonusMultiplier);
                                    ResultDetail earlyBonus = new ResultDetail(result, removalLine);
                                    earlyBonus.AddBonusTime(extraBonus);
                                    bonusTime += extraBonus;
                                }
                            }
                            result.AddLine(removalLine);
                        }
                    }
                }
                
                /// <summary>
                /// Runs last, on the final time. It applies the set-time adjustment and then the
                /// result cap, so the cap also limits a time that was extended by SetTime.
                /// </summary>
                public void CalcFinalResult(ComplexScoringResult result)
                {
                    if (settings != null)
                    {
                        if (settings.Mode == RalriTroMode.SetTime && result.course.ComplexScoringConfig.TimeSettings != null)
                        {
                            // In SetTime mode a result that has not failed and finished before
                            // close is given the remaining time until close. For example, a
                            // 50-minute result that finished 5 minutes early becomes 55. A null
                            // timeResult stays null.
                            if (!result.ResultDetailTotals.Failed && result.finishTime.HasValue && result.finishTime.Value < settings.Close)
                            {
                                //Override result
                                result.timeResult = result.timeResult + (settings.Close - result.finishTime.Value);
                            }
                        }

                        // Clamps the final time to the cap, for example 95 minutes with a
                        // 90-minute cap becomes 90. The cap applies whether or not the result
                        // failed.
                        if (settings.ResultTimeCap.HasValue)
                        {
                            if (result.timeResult.HasValue && result.timeResult.Value > settings.ResultTimeCap.Value)
                            {
                                result.timeResult = settings.ResultTimeCap.Value;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
