/*
 * Scores the per-punch complex rules for one result: multiplier values, skill levels gathered and
 * consumed, bonuses or penalties by visit count, speed bonuses, and close or max time limits with
 * a late-finish penalty. Each component keeps state across the punches of one result, so outcomes
 * depend on the order in which punches arrive. SkillsResultComponent owns a
 * MultiplierControlComponent and passes every punch to it first. That keeps multiplier values
 * current before skill requirements are scaled by them. Outcomes go out as notes on the split and
 * as ResultDetail or ResultDetailTotal objects, with bonus and penalty figures built by
 * BonusPenaltyTimeOrPointsResultComponent.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class MultiplierControlComponent : ResultComponentBase
            {
                /// <summary>
                /// Used only to test whether a multiplier time band is open at a chosen time.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent = new OpenBandResultComponent();
                /// <summary>
                /// Current value for each directly set multiplier number, filled by course
                /// defaults, multiplier controls and open time bands. Numbers never set here read
                /// as 0 in GetMultiplier unless they are count-based.
                /// </summary>
                private Dictionary<int, decimal> multipliers = new Dictionary<int, decimal>();
                /// <summary>
                /// Time stored for each time set number by a control that carries
                /// MultiplierTimeBandTimeSet, for later time bands that name that set. A stored
                /// null makes those bands be skipped.
                /// </summary>
                private Dictionary<int, TimeSpan?> timeSetNumbers = new Dictionary<int, TimeSpan?>();
                /// <summary>
                /// Range table for each count-based multiplier number, passed to
                /// GetMultiplierFromRange together with the visit count.
                /// </summary>
                private Dictionary<int, ComplexScoringConfig.MultiplierCountRange[]> multiplierCountRangeLookup = new Dictionary<int, ComplexScoringConfig.MultiplierCountRange[]>();
                /// <summary>
                /// Distinct controls counted for each count-based multiplier number. A key here
                /// marks the number as count-based, and that takes precedence over the multipliers
                /// dictionary in GetMultiplier.
                /// </summary>
                private Dictionary<int, List<CourseControl>> multiplierCountControlsVisited = new Dictionary<int, List<CourseControl>>();

                /// <summary>
                /// Seeds state from the course configuration. Dictionary.Add throws if two
                /// MultiplierCountRanges entries share a MultiplierNumber.
                /// </summary>
                public MultiplierControlComponent(SplitWorking.ResultWorking result)
                {
                    // Defaults go through SetMultiplier, so a repeated default number is added on
                    // when IsAddtional is set and replaced otherwise.
                    if (result.CourseVariant.Course.ComplexScoringConfig.MultiplierDefaults != null)
                    {
                        foreach (var multiplierControl in result.CourseVariant.Course.ComplexScoringConfig.MultiplierDefaults.MultiplierControl)
                        {
                            SetMultiplier(multiplierControl);
                        }
                    }

                    if (result.CourseVariant.Course.ComplexScoringConfig.MultiplierCountRanges != null)
                    {
                        foreach (var multiplierRange in result.CourseVariant.Course.ComplexScoringConfig.MultiplierCountRanges)
                        {
                            // Every count-based number starts with an empty visited list, so its
                            // multiplier is read from its range at a count of 0 until a counting
                            // control is punched.
                            multiplierCountRangeLookup.Add(multiplierRange.MultiplierNumber, multiplierRange.MultiplierCountRange);
                            multiplierCountControlsVisited.Add(multiplierRange.MultiplierNumber, new List<CourseControl>());
                        }
                    }
                }

                /// <summary>
                /// Runs four independent checks in a fixed order. The time-band step reads
                /// timeSetNumbers before this punch stores its own time set, so a control that both
                /// reads and sets the same set uses the value stored earlier.
                /// </summary>
                public void ProcessPunch(SplitWorking split, TimeSpan? openBandTime)
                {
                    if (split.CourseControl.ComplexScoringConfig.MultiplierControl != null)
                    {
                        SetMultiplier(split.CourseControl.ComplexScoringConfig.MultiplierControl);
                        ReportMultiplier(split, split.CourseControl.ComplexScoringConfig.MultiplierControl.MultiplierNumber);
                    }

                    if (split.CourseControl.ComplexScoringConfig.MultiplierTimeBands != null)
                    {
                        // Picks the time used to test the bands. With no TimeSetNumber it is the
                        // openBandTime passed in; otherwise it is the time stored for that set, or
                        // null if no control has stored one. Example: a band naming set 2 after
                        // set 2 stored 00:40:00 is tested at 00:40:00.
                        TimeSpan? doBandsTimeUsed = split.CourseControl.ComplexScoringConfig.MultiplierTimeBands.TimeSetNumber == null ? openBandTime : (timeSetNumbers.ContainsKey(split.CourseControl.ComplexScoringConfig.MultiplierTimeBands.TimeSetNumber.Value) ? timeSetNumbers[split.CourseControl.ComplexScoringConfig.MultiplierTimeBands.TimeSetNumber.Value] : (TimeSpan?)null);

                        if (doBandsTimeUsed != null)
                        {
                            foreach (var multiplierTimeBand in split.CourseControl.ComplexScoringConfig.MultiplierTimeBands.MultiplierTimeBand)
                            {
                                // Every band open at that time applies in list order, so a later
                                // open band replaces or adds to the value an earlier one set for
                                // the same number.
                                if (openBandResultComponent.IsOpen(multiplierTimeBand.OpenBand, doBandsTimeUsed, doBandsTimeUsed))
                                {
                                    SetMultiplier(multiplierTimeBand.MultiplierControl);
                                    ReportMultiplier(split, multiplierTimeBand.MultiplierControl.MultiplierNumber);
                                }
                            }
                        }
                    }

                    // Overwrites any earlier time for this set with the current openBandTime,
                    // which may itself be null.
                    if (split.CourseControl.ComplexScoringConfig.MultiplierTimeBandTimeSet != null)
                    {
                        if (timeSetNumbers.ContainsKey(split.CourseControl.ComplexScoringConfig.MultiplierTimeBandTimeSet.TimeSetNumber))
                        {
                            timeSetNumbers[split.CourseControl.ComplexScoringConfig.MultiplierTimeBandTimeSet.TimeSetNumber] = openBandTime;
                        }
                        else
                        {
                            timeSetNumbers.Add(split.CourseControl.ComplexScoringConfig.MultiplierTimeBandTimeSet.TimeSetNumber, openBandTime);
                        }
                    }

                    // Counting happens only for numbers that have a range configured. Each control
                    // counts once per number: a revisit adds a "Visited before" note and leaves
                    // the count unchanged.
                    if (split.CourseControl.ComplexScoringConfig.MultiplierCountControl != null)
                    {
                        if (multiplierCountControlsVisited.ContainsKey(split.CourseControl.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber))
                        {
                            if (multiplierCountControlsVisited[split.CourseControl.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber].Contains(split.CourseControl))
                            {
                                split.AddNote("Visited before");
                            }
                            else
                            {
                                multiplierCountControlsVisited[split.CourseControl.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber].Add(split.CourseControl);
                                // Reported after the control is added, so the note shows the value
                                // for the new count.
                                ReportMultiplier(split, split.CourseControl.ComplexScoringConfig.MultiplierCountControl.MultiplierNumber);
                            }
                        }
                    }
                }

                private void SetMultiplier(ComplexScoringConfig.MultiplierControl multiplierControl)
                {
                    SetMultiplier(multiplierControl.MultiplierNumber, multiplierControl.MultiplierValue, multiplierControl.IsAddtional);
                }

                /// <summary>
                /// The first value for a number is stored as is, whatever isAdditional says. After
                /// that, additional values add on and others replace. Example: 1.5 first, then
                /// additional 0.5 gives 2.0, then a non-additional 1 gives 1.
                /// </summary>
                public void SetMultiplier(int multiplierNumber, decimal multiplierValue, bool isAdditional)
                {
                    if (!this.multipliers.ContainsKey(multiplierNumber))
                    {
                        this.multipliers.Add(multiplierNumber, multiplierValue);
                    }
                    else
                    {
                        if (isAdditional)
                        {
                            this.multipliers[multiplierNumber] += multiplierValue;
                        }
                        else
                        {
                            this.multipliers[multiplierNumber] = multiplierValue;
                        }
                    }
                }

                /// <summary>
                /// The note uses the value GetMultiplier resolves, so for a count-based number it
                /// is the range value, not anything in the multipliers dictionary.
                /// </summary>
                public void ReportMultiplier(SplitWorking split, int multiplierNumber)
                {
                    split.AddNote("Multiplier: " + GetMultiplier(multiplierNumber).ToString());
                }

                /// <summary>
                /// Count-based numbers are resolved from their range and the number of distinct
                /// controls counted, and any value also set directly is ignored. An unknown number
                /// returns 0, which makes any requirement scaled by it become 0.
                /// </summary>
                public decimal GetMultiplier(int multiplierNumber)
                {
                    if (multiplierCountControlsVisited.ContainsKey(multiplierNumber))
                    {
                        return GetMultiplierFromRange(multiplierCountRangeLookup[multiplierNumber], (decimal)multiplierCountControlsVisited[multiplierNumber].Count);
                    }

                    if (multipliers.ContainsKey(multiplierNumber))
                    {
                        return multipliers[multiplierNumber];
                    }

                    return 0;
                }
            }

            /// <summary>
            /// Tracks skill levels by type as skills controls are punched, checks required levels
            /// at skills checks, and records what successful checks consume. The amount available
            /// for a type is always its gathered level minus its consumed amount.
            /// </summary>
            private class SkillsResultComponent : ResultComponentBase
            {
                private MultiplierControlComponent multiplierControlComponent;
                /// <summary>
                /// Holds each skills control at most once. It is used to refuse revisits when
                /// AllowRevisit is false and is cleared by ResetAfter.
                /// </summary>
                private List<CourseControl> skillsControlsVisited = new List<CourseControl>();
                /// <summary>
                /// Gathered level per type. Every type added here is also added to
                /// skillsLevelConsumed with 0, so the two dictionaries keep the same keys.
                /// </summary>
                private Dictionary<string, int> skillsLevel = new Dictionary<string, int>();
                private Dictionary<string, int> skillsLevelConsumed = new Dictionary<string, int>();
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                public SkillsResultComponent(SplitWorking.ResultWorking result)
                {
                    this.multiplierControlComponent = new MultiplierControlComponent(result);
                }

                /// <summary>
                /// Multiplier handling runs first for every punch; skill gathering follows only
                /// when the control has a SkillsControl.
                /// </summary>
                public void ProcessPunch(SplitWorking split, TimeSpan? multiplierOpenBandTime)
                {
                    multiplierControlComponent.ProcessPunch(split, multiplierOpenBandTime);

                    if (split.CourseControl.ComplexScoringConfig.SkillsControl != null)
                    {
                        ProcessSkillsControl(split, split.CourseControl.ComplexScoringConfig.SkillsControl);
                    }
                }

                /// <summary>
                /// Reads SkillsControl without a null test, so only call this for controls that
                /// have one. It sees only earlier visits, because ProcessSkillsControl adds the
                /// control afterwards.
                /// </summary>
                public bool SkillsControlIsInvalid(SplitWorking split)
                {
                    bool isInvalid = false;

                    if (!split.CourseControl.ComplexScoringConfig.SkillsControl.AllowRevisit && skillsControlsVisited.Contains(split.CourseControl))
                    {
                        split.AddNote("Visited before");
                        isInvalid = true;
                    }

                    return isInvalid;
                }

                /// <summary>
                /// A type seen for the first time is stored with its value and zero consumption.
                /// Later it is either replaced or added to, and its consumption is kept either way.
                /// Example: A gathers 3, then 2 more gives 5, or 2 with ReplacePreviousSkillLevel.
                /// </summary>
                public void ProcessSkillsControl(SplitWorking split, ComplexScoringConfig.SkillsControl skillsControl)
                {
                    if (!skillsControlsVisited.Contains(split.CourseControl))
                    {
                        skillsControlsVisited.Add(split.CourseControl);
                    }

                    foreach (var skillsLevelValue in skillsControl.SkillsLevelValue)
                    {
                        if (!skillsLevel.ContainsKey(skillsLevelValue.Type))
                        {
                            skillsLevel.Add(skillsLevelValue.Type, skillsLevelValue.Value);
                            skillsLevelConsumed.Add(skillsLevelValue.Type, 0);
                        }
                        else
                        {
                            if (skillsControl.ReplacePreviousSkillLevel)
                            {
                                skillsLevel[skillsLevelValue.Type] = skillsLevelValue.Value;
                            }
                            else
                            {
                                skillsLevel[skillsLevelValue.Type] += skillsLevelValue.Value;
                            }
                        }

                        // Output happens after each type is updated and shows the gathered level
                        // without subtracting consumption.
                        if (skillsControl.SkillsLevelOutput != null)
                        {
                            DoSkillsLevelOutput(split, skillsLevelValue.Type, skillsControl.SkillsLevelOutput, false);
                        }
                    }
                }

                /// <summary>
                /// Valid only if every required type is met; a null requirement list is valid. A
                /// type never gathered counts as 0 available, and the required value is first
                /// scaled by its multiplier.
                /// </summary>
                private bool CheckSkills(ComplexScoringConfig.SkillsCheck skillsCheck)
                {
                    bool isValid = true;

                    if (skillsCheck.SkillsLevelRequired != null)
                    {
                        foreach (var skillsCheckControl in skillsCheck.SkillsLevelRequired)
                        {
                            int skillsValueRequired = SkillsValueRequiredIncMultiplier(skillsCheckControl);
                            int skillsLevelValue = 0;
                            
                            if (skillsLevel.ContainsKey(skillsCheckControl.SkillsLevelValue.Type))
                            {
                                skillsLevelValue = skillsLevel[skillsCheckControl.SkillsLevelValue.Type] - skillsLevelConsumed[skillsCheckControl.SkillsLevelValue.Type];
                            }

                            // Example: level 5 with 2 consumed leaves 3; a required 2 under
                            // multiplier 1.5 becomes 3. That passes, unless MustBeGreaterThan is
                            // set, which makes an exact match fail.
                            if (skillsLevelValue < skillsValueRequired || (skillsLevelValue == skillsValueRequired && skillsCheck.MustBeGreaterThan))
                            {
                                isValid = false;
                            }
                        }
                    }

                    return isValid;
                }

                /// <summary>
                /// Failure actions run only when Fail is configured: its note, any check result,
                /// and the invalid flag. The method returns true only when PunchInvalid is set.
                /// </summary>
                public bool SkillsCheckIsInvalid(SplitWorking split, ComplexScoringConfig.SkillsCheck skillsCheck)
                {
                    bool isInvalid = false;

                    if (!CheckSkills(skillsCheck) && skillsCheck.Fail != null)
                    {
                        if (!string.IsNullOrEmpty(skillsCheck.Fail.Note))
                        {
                            split.AddNote(skillsCheck.Fail.Note);
                        }

                        if (skillsCheck.Fail.PunchInvalid)
                        {
                            isInvalid = true;
                        }

                        if (skillsCheck.Fail.SkillsCheckResult != null)
                        {
                            ProcessSkillsCheckResult(split, split.CourseControl, skillsCheck.Fail.SkillsCheckResult);
                        }
                    }

                    return isInvalid;
                }

                /// <summary>
                /// Success actions and consumption run only for a split not already invalid and a
                /// check that passes. ResetAfter is applied afterwards in every case.
                /// </summary>
                public void ProcessSkillsCheck(SplitWorking split, ComplexScoringConfig.SkillsCheck skillsCheck)
                {
                    if (!split.Invalid)
                    {
                        if (CheckSkills(skillsCheck))
                        {
                            if (skillsCheck.Success != null)
                            {
                                if (!string.IsNullOrEmpty(skillsCheck.Success.Note))
                                {
                                    split.AddNote(skillsCheck.Success.Note);
                                }

                                if (skillsCheck.Success.SkillsCheckResult != null)
                                {
                                    ProcessSkillsCheckResult(split, split.CourseControl, skillsCheck.Success.SkillsCheckResult);
                                }

                                if (skillsCheck.Success.SkillsCheckResultTotalSkillLevel != null)
                                {
                                    ProcessSkillsCheckResultTotalSkillLevel(split, split.CourseControl, skillsCheck.Success.SkillsCheckResultTotalSkillLevel);
                                }
                            }

                            // Consumption comes after the success outputs, so those outputs see
                            // levels from before this check consumes.
                            if (skillsCheck.SkillsLevelRequired != null)
                            {
                                foreach (var skillsCheckControl in skillsCheck.SkillsLevelRequired)
                                {
                                    if (skillsCheckControl.SkillsConsume != null && skillsLevelConsumed.ContainsKey(skillsCheckControl.SkillsLevelValue.Type))
                                    {
                                        // This indexes consumption by the required type, so a
                                        // type that was never gathered consumes nothing and
                                        // gives no output. The amount consumed is
                                        // the requirement after the multiplier is applied, the
                                        // same figure the check compared against.
                                        skillsLevelConsumed[skillsCheckControl.SkillsLevelValue.Type] += SkillsValueRequiredIncMultiplier(skillsCheckControl);

                                        if (skillsCheckControl.SkillsConsume.SkillsLevelOutput != null)
                                        {
                                            // Passing true makes this output show the level after
                                            // consumption, unlike the output at gathering.
                                            DoSkillsLevelOutput(split, skillsCheckControl.SkillsLevelValue.Type, skillsCheckControl.SkillsConsume.SkillsLevelOutput, true);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Clears visits, levels and consumption, so every control may be revisited and
                    // all types start again from nothing.
                    if (skillsCheck.ResetAfter)
                    {
                        skillsControlsVisited.Clear();
                        skillsLevel.Clear();
                        skillsLevelConsumed.Clear();
                    }
                }

                /// <summary>
                /// Sets consumption back to 0 for each listed type already known; unknown types are
                /// ignored and gathered levels are left as they are.
                /// </summary>
                public void ProcessSkillsLevelConsumptionReset(ComplexScoringConfig.SkillsLevelConsumptionReset[] skillsLevelConsumptionReset)
                {
                    foreach (var reset in skillsLevelConsumptionReset)
                    {
                        if (skillsLevelConsumed.ContainsKey(reset.Type))
                        {
                            skillsLevelConsumed[reset.Type] = 0;
                        }
                    }
                }

                /// <summary>
                /// The total sums gathered levels and ignores consumption. Every range holding the
                /// total applies, with both ends inclusive. Example: levels 3 and 4 give 7, so
                /// ranges 5 to 9 and 7 to 7 both apply and each adds its detail.
                /// </summary>
                public ResultDetailTotal ProcessSkillsCheckResultTotalSkillLevel(SplitWorking split, CourseControl control, ComplexScoringConfig.SkillsCheckResultTotalSkillLevel[] skillsCheckResultTotalSkillLevels)
                {
                    int totalSkillLevel = 0;

                    foreach (int item in skillsLevel.Values)
                    {
                        totalSkillLevel += item;
                    }

                    List<ResultDetailBase> details = new List<ResultDetailBase>();

                    foreach (var skillsCheckResultTotalSkillLevel in skillsCheckResultTotalSkillLevels)
                    {
                        if (totalSkillLevel >= skillsCheckResultTotalSkillLevel.TotalSkillsFrom && totalSkillLevel <= skillsCheckResultTotalSkillLevel.TotalSkillsTo)
                        {
                            ResultDetailBase detailToAdd = ProcessSkillsCheckResult(split, control, skillsCheckResultTotalSkillLevel.SkillsCheckResult);

                            if (detailToAdd != null)
                            {
                                details.Add(detailToAdd);
                            }
                        }
                    }

                    return new ResultDetailTotal(split.Result, details.ToArray());
                }

                /// <summary>
                /// The scaled value is rounded away from zero before the cast. Example: 3 × 1.5 =
                /// 4.5 gives 5. Multiplier 0 from an unknown number gives 0.
                /// </summary>
                private int SkillsValueRequiredIncMultiplier(ComplexScoringConfig.SkillsLevelRequired skillControlCheck)
                {
                    int skillsValueRequired = skillControlCheck.SkillsLevelValue.Value;

                    if (skillControlCheck.UseMultiplierNumber != null)
                    {
                        skillsValueRequired = (int)Math.Round(multiplierControlComponent.GetMultiplier(skillControlCheck.UseMultiplierNumber.Value) * skillsValueRequired, MidpointRounding.AwayFromZero);
                    }

                    return skillsValueRequired;
                }

                /// <summary>
                /// OverallTotal sums over every known type; otherwise only the given type is used.
                /// The label is PreLabel or empty, or the type name when UseTypeAsPreLabel is set.
                /// Example: type A with level 5 and 2 consumed, shown with consumption, gives the
                /// note "A3".
                /// </summary>
                private void DoSkillsLevelOutput(SplitWorking split, string skillsLevelType, ComplexScoringConfig.SkillsLevelOutput[] output, bool showLevelAllowingForConsumption)
                {
                    foreach (var skillsLevelOutput in output)
                    {
                        int levelValue;

                        if (skillsLevelOutput.OverallTotal)
                        {
                            levelValue = 0;

                            foreach (var key in skillsLevel.Keys)
                            {
                                levelValue += skillsLevel[key];

                                if (showLevelAllowingForConsumption)
                                {
                                    levelValue -= skillsLevelConsumed[key];
                                }
                            }
                        }
                        else
                        {
                            // The indexer needs the type to exist. Both callers pass a type that
                            // is known: one just gathered, or one checked against
                            // skillsLevelConsumed, which holds the same keys.
                            levelValue = skillsLevel[skillsLevelType];

                            if (showLevelAllowingForConsumption)
                            {
                                levelValue -= skillsLevelConsumed[skillsLevelType];
                            }
                        }

                        string preLabel = skillsLevelOutput.PreLabel ?? string.Empty;

                        if (skillsLevelOutput.UseTypeAsPreLabel)
                        {
                            preLabel = skillsLevelType;
                        }

                        split.AddNote(preLabel + levelValue.ToString());
                    }
                }

                /// <summary>
                /// Adds the note, if any, on its own. It returns null when there is no result or no
                /// bonus or penalty, and callers test for that null.
                /// </summary>
                private ResultDetailTotal ProcessSkillsCheckResult(SplitWorking split, CourseControl control, ComplexScoringConfig.SkillsCheckResult skillsCheckResult)
                {
                    ResultDetailTotal detail = null;

                    if (skillsCheckResult != null)
                    {
                        if (!string.IsNullOrEmpty(skillsCheckResult.Note))
                        {
                            split.AddNote(skillsCheckResult.Note);
                        }

                        if (skillsCheckResult.BonusPenaltyTimeOrPoints != null)
                        {
                            detail = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, control, skillsCheckResult.BonusPenaltyTimeOrPoints, null);
                        }
                    }

                    return detail;
                }
            }

            /// <summary>
            /// Turns a visit count into notes and bonuses or penalties from every configured band
            /// whose inclusive range holds the count.
            /// </summary>
            private class NumberOfVisitsResultComponent : ResultComponentBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyControlComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// Writes the notes and details onto the split passed in.
                /// </summary>
                public ResultDetailTotal ProcessNumberOfVisits(SplitWorking split, ComplexScoringConfig.NumberOfVisits[] numberOfVisits, int numberVisited, string name)
                {
                    List<ResultDetailTotal> bonusPenalties = new List<ResultDetailTotal>();

                    foreach (var numOfVisits in NumberOfVisitsThatApply(numberOfVisits, numberVisited))
                    {
                        split.AddNote(Description(numOfVisits, numberVisited, name));
                        bonusPenalties.AddRange(AddBonusOrPens(split, numOfVisits));
                    }

                    return new ResultDetailTotal(split.Result, bonusPenalties.ToArray());
                }

                /// <summary>
                /// Each matching band gets its own adjustment split through the delegate, labelled
                /// with the band description. Its bonus or penalty is gathered in the callback. The
                /// total holds whatever the callbacks added by the time the loop ends.
                /// </summary>
                public ResultDetailTotal ProcessNumberOfVisits(SplitWorking.ResultWorking result, CreateSplitForAdjustmentDelegate createSplitForAdjustment, ComplexScoringConfig.NumberOfVisits[] numberOfVisits, int numberVisited, string name)
                {
                    List<ResultDetailTotal> bonusPenalties = new List<ResultDetailTotal>();

                    foreach (var numOfVisits in NumberOfVisitsThatApply(numberOfVisits, numberVisited))
                    {
                        createSplitForAdjustment(result, Description(numOfVisits, numberVisited, name), false,
                            delegate (SplitWorking split)
                            {
                                bonusPenalties.AddRange(AddBonusOrPens(split, numOfVisits));
                            });
                    }

                    return new ResultDetailTotal(result, bonusPenalties.ToArray());
                }

                /// <summary>
                /// Keeps every match in configuration order. Example: 3 visits with bands 1 to 3
                /// and 3 to 5 applies both.
                /// </summary>
                private ComplexScoringConfig.NumberOfVisits[] NumberOfVisitsThatApply(ComplexScoringConfig.NumberOfVisits[] numberOfVisits, int numberVisited)
                {
                    List<ComplexScoringConfig.NumberOfVisits> numOfVisitsToUse = new List<ComplexScoringConfig.NumberOfVisits>();

                    foreach (var numOfVisits in numberOfVisits)
                    {
                        if (numberVisited >= numOfVisits.VisitFrom && numberVisited <= numOfVisits.VisitTo)
                        {
                            numOfVisitsToUse.Add(numOfVisits);
                        }
                    }

                    return numOfVisitsToUse.ToArray();
                }

                /// <summary>
                /// Falls back to a generated text; for example, 3 visits and the name "controls"
                /// give "Visited 3 controls".
                /// </summary>
                private string Description(ComplexScoringConfig.NumberOfVisits numOfVisits, int numberVisited, string name)
                {
                    if (!string.IsNullOrEmpty(numOfVisits.Description))
                    {
                        return numOfVisits.Description;
                    }

                    return "Visited " + numberVisited.ToString() + " " + name;
                }

                /// <summary>
                /// No control is passed to the bonus component here. With no bonus or penalty
                /// configured, an empty array is returned so AddRange adds nothing.
                /// </summary>
                private ResultDetailTotal[] AddBonusOrPens(SplitWorking split, ComplexScoringConfig.NumberOfVisits numOfVisits)
                {
                    if (numOfVisits.BonusPenaltyTimeOrPoints != null)
                    {
                        return new[] { bonusPenaltyControlComponent.ProcessPunch(split, null, numOfVisits.BonusPenaltyTimeOrPoints, null) };
                    }

                    return new ResultDetailTotal[0];
                }
            }

            private class SpeedBonusComponent : ResultComponentBase
            {
                /// <summary>
                /// Returns a detail even when it carries no bonus. The bonus shrinks linearly from
                /// MaxBonusTime to zero over BonusPeriod once the grace period is used up.
                /// </summary>
                public ResultDetail Process(SplitWorking split, ComplexScoringConfig.SpeedBonus speedBonus, TimeSpan timeTaken)
                {
                    ResultDetail detail = new ResultDetail(split, null);

                    // Clamping at zero means any time within the grace period earns the full
                    // bonus.
                    TimeSpan adjustedForGracePeriod = timeTaken - speedBonus.GracePeriod;

                    if (adjustedForGracePeriod < TimeSpan.Zero)
                    {
                        adjustedForGracePeriod = TimeSpan.Zero;
                    }

                    // Strictly less, so reaching BonusPeriod earns nothing. Because of the clamp,
                    // a zero BonusPeriod never reaches the division. Example: grace 60s, period
                    // 300s, max 120s and time 210s leave 150s, giving 120 × 150 / 300 = 60s.
                    if (adjustedForGracePeriod < speedBonus.BonusPeriod)
                    {
                        detail.AddBonusTime(TimeSpan.FromSeconds((speedBonus.MaxBonusTime.TotalSeconds * (speedBonus.BonusPeriod - adjustedForGracePeriod).TotalSeconds / speedBonus.BonusPeriod.TotalSeconds)));
                    }

                    return detail;
                }
            }

            private partial class RalriTroResultComponent : ResultComponentBase
            {
                private bool lostAllBonus;
                private bool gotFinishControl;
                /// <summary>
                /// Null until ChangeSettings is called; while null, IsInvalid returns false and
                /// ProcessPunch does nothing.
                /// </summary>
                private ComplexScoringConfig.RalriTroSettings settings;
                /// <summary>
                /// Penalty already applied at earlier finish-control punches. Each new one adds
                /// only the difference, so the total added equals the latest full penalty.
                /// </summary>
                private TimeSpan finishPenalty = TimeSpan.Zero;

                /// <summary>
                /// Uses the configured time, replaced by the entry's manual value when an override
                /// name is given and the entry holds a ManualValueSeconds under it. A manual value
                /// of any other type leaves the configured time in place.
                /// </summary>
                public static TimeSpan CloseTime(SplitWorking.ResultWorking result, ComplexScoringConfig.RalriTroSettingsClose closeConfig)
                {
                    TimeSpan closeTime = closeConfig.Time;

                    if (!string.IsNullOrEmpty(closeConfig.ManualValueTimeOverride))
                    {
                        if (result.Entry.GetManualValue(closeConfig.ManualValueTimeOverride) is ManualValueSeconds manualCloseTime)
                        {
                            closeTime = manualCloseTime.ValueAsTimeSpan;
                        }
                    }

                    return closeTime;
                }

                /// <summary>
                /// Same override rule as CloseTime, applied to the max time.
                /// </summary>
                public static TimeSpan MaxTime(SplitWorking.ResultWorking result, ComplexScoringConfig.RalriTroSettingsMax maxConfig)
                {
                    TimeSpan maxTime = maxConfig.Time;

                    if (!string.IsNullOrEmpty(maxConfig.ManualValueTimeOverride))
                    {
                        if (result.Entry.GetManualValue(maxConfig.ManualValueTimeOverride) is ManualValueSeconds manualMaxTime)
                        {
                            maxTime = manualMaxTime.ValueAsTimeSpan;
                        }
                    }

                    return maxTime;
                }

                /// <summary>
                /// Records whether any control on the variant carries finish-control configuration.
                /// </summary>
                public RalriTroResultComponent(CourseVariant courseVariant)
                {
                    gotFinishControl = false;

                    foreach (var control in courseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.FinishControl != null)
                        {
                            gotFinishControl = true;
                            break;
                        }
                    }
                }

                public void ChangeSettings(ComplexScoringConfig.RalriTroSettings settings)
                {
                    this.settings = settings;
                }

                /// <summary>
                /// Checks a punch against close or max, which applies only when the result has a
                /// start time, and then against a time before zero, which does not need one. Either
                /// failure adds a note and returns true.
                /// </summary>
                public bool IsInvalid(SplitWorking split)
                {
                    bool isInvalid = false;

                    if (settings != null)
                    {
                        TimeSpan? time = split.PunchTime();

                        if (time != null)
                        {
                            if (split.Result.StartTime != null)
                            {
                                // Defaults come from settings, and Close is read without a null
                                // test, so settings must carry Close.
                                bool timingTypeIsClose = settings.Close.ControlsShut;
                                bool timingTypeIsMax = settings.Max != null && settings.Max.ControlsShut;

                                // Controls numbered at or above FinishControlNumber are not shut
                                // by default, though the per-control override below can still shut
                                // them.
                                if (split.CourseControl.Number >= CourseControl.FinishControlNumber)
                                {
                                    timingTypeIsClose = false;
                                    timingTypeIsMax = false;
                                }

                                if (split.CourseControl.ComplexScoringConfig.RalriTroControl != null)
                                {
                                    if (split.CourseControl.ComplexScoringConfig.RalriTroControl.Shut != null)
                                    {
                                        // None turns off both limits, and Max switches to max
                                        // alone. Close turns close on but leaves max as it was,
                                        // which has no effect because close is tested first.
                                        switch (split.CourseControl.ComplexScoringConfig.RalriTroControl.Shut.Value)
                                        {
                                            case ComplexScoringConfig.RalriTroControlsShut.None:
                                                timingTypeIsClose = false;
                                                timingTypeIsMax = false;
                                                break;
                                            case ComplexScoringConfig.RalriTroControlsShut.Close:
                                                timingTypeIsClose = true;
                                                break;
                                            case ComplexScoringConfig.RalriTroControlsShut.Max:
                                                timingTypeIsClose = false;
                                                timingTypeIsMax = true;
                                                break;
                                        }
                                    }
                                }

                                if (timingTypeIsClose)
                                {
                                    // Strictly later than close is invalid; a punch exactly at
                                    // close is accepted.
                                    if (time > CloseTime(split.Result, settings.Close))
                                    {
                                        split.AddNote("After close");
                                        isInvalid = true;
                                    }
                                }
                                else if (timingTypeIsMax)
                                {
                                    // Max is tested for null again because a per-control override
                                    // can turn on max when settings have no Max.
                                    if (settings.Max != null && time > MaxTime(split.Result, settings.Max))
                                    {
                                        split.AddNote("After max");
                                        isInvalid = true;
                                    }
                                }
                            }

                            // A negative punch time is rejected only where controls count as open
                            // at start. Controls numbered 0 or below default to not open, and a
                            // per-control OpenAtStart overrides the default either way.
                            if (time < TimeSpan.Zero)
                            {
                                bool controlsOpenAtStart = settings.ControlsOpenAtStart;

                                if (split.CourseControl.Number <= 0)
                                {
                                    controlsOpenAtStart = false;
                                }

                                if (split.CourseControl.ComplexScoringConfig.RalriTroControl != null)
                                {
                                    if (split.CourseControl.ComplexScoringConfig.RalriTroControl.OpenAtStart != null)
                                    {
                                        controlsOpenAtStart = split.CourseControl.ComplexScoringConfig.RalriTroControl.OpenAtStart.Value;
                                    }
                                }

                                if (controlsOpenAtStart)
                                {
                                    split.AddNote("Before start");
                                    isInvalid = true;
                                }
                            }
                        }
                    }

                    return isInvalid;
                }

                /// <summary>
                /// Applies the late-finish penalty only on controls with finish-control
                /// configuration, a finish time later than close, and a nonzero factor. Past max
                /// with DoNotApplyPenaltyFactor set, nothing is added and finishPenalty stays
                /// unchanged.
                /// </summary>
                public void ProcessPunch(SplitWorking split)
                {
                    if (settings != null && split.CourseControl.ComplexScoringConfig.FinishControl != null)
                    {
                        if (split.FinishTime != null)
                        {
                            if (split.FinishTime > CloseTime(split.Result, settings.Close) && settings.Close.PenaltyFactor != 0)
                            {
                                bool reportPenalty = true;

                                if (settings.Max != null)
                                {
                                    if (split.FinishTime > MaxTime(split.Result, settings.Max))
                                    {
                                        reportPenalty = !settings.Max.DoNotApplyPenaltyFactor;
                                    }
                                }

                                if (reportPenalty)
                                {
                                    // Example: close 3600s, finish 3690s and factor 2 give 180s in
                                    // total; if 100s was added before, this adds 80s as penalty
                                    // time on a new ResultDetail for the split.
                                    TimeSpan totalPenalty = TimeSpan.FromSeconds((split.FinishTime.Value - CloseTime(split.Result, settings.Close)).TotalSeconds * settings.Close.PenaltyFactor);
                                    new ResultDetail(split, null).AddPenaltyTime(totalPenalty - finishPenalty);
                                    finishPenalty = totalPenalty;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
