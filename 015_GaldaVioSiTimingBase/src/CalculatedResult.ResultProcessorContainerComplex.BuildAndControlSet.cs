/*
 * Scores courses that use complex scoring settings by turning each entry's punches into bonus,
 * penalty, failure and export data. Each processor class is gated by ProcessorApplies and resets
 * its per-result state in InitaliseStorage. It then takes one ProcessPunch call per split and adds
 * adjustment splits in AfterAllPunches through the createSplitForAdjustment callback.
 * CalculateTotal may replace the base total, and ExportColumns appends its columns after the base
 * ones. Both read state filled in by the earlier steps, so calling them before AfterAllPunches
 * gives results built from reset or partial state.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class RunningOutOfTimeResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// After the base handling, adds up to two adjustment splits. The first is a
                /// survived-time bonus, capped by the course time limit or close time. The second
                /// is a bonus for the points levels reached, where only the highest reached level
                /// can decline with a late finish.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.BonusIsTimeSurvived != null)
                    {
                        // Starts from the total time gained, for example 50 minutes. With
                        // MaxBonusIsTimeLimit set and a 45 minute limit, the check below cuts it
                        // to 45 minutes. Without a limit it stays at 50.
                        TimeSpan bonus = timeGainedTotal;
                        if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.BonusIsTimeSurvived.MaxBonusIsTimeLimit)
                        {
                            // A course time limit takes precedence over the ralritro
                            // close time. If neither is configured, the bonus is left uncapped.
                            TimeSpan? time = null;
                            if (Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                            {
                                time = Result.CourseVariant.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
                            }
                            else if (Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null)
                            {
                                time = RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close);
                            }

                            // The cap only lowers the bonus, so a limit longer than the time
                            // gained leaves it unchanged.
                            if (time.HasValue && time.Value < bonus)
                            {
                                bonus = time.Value;
                            }
                        }

                        // This runs after the cap, so an entry that gained no controls gets zero
                        // bonus whatever the time limit.
                        if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.BonusIsTimeSurvived.ZeroBonusForNonScore && controlsGained.Count == 0)
                        {
                            bonus = TimeSpan.Zero;
                        }
                        // The bonus value is captured by the callback, so the split records the
                        // value fixed by the steps above.
                        createSplitForAdjustment(Result, "Bonus", false, delegate(SplitWorking split)
                        {
                            new ResultDetail(split).AddBonusTime(bonus);
                        });
                    }

                    // A currentLevelPtr of zero means no level was reached, so no level split is
                    // created.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null &&
                        currentLevelPtr > 0)
                    {
                        // Notes explain a reduced or zeroed bonus, and levelToBonus maps each
                        // level index to its bonus time.
                        var notes = new List<string>();
                        var levelToBonus = new Dictionary<int, TimeSpan>();
                        
                        // Visits only the levels below currentLevelPtr, that is, the levels
                        // reached.
                        for (int x = 0; x < currentLevelPtr; x++)
                        {
                            // A level without DecliningBonusTime gets no entry, so it adds no
                            // bonus and its levelBonusesGained slot is not set here.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[x].DecliningBonusTime != null)
                            {
                                TimeSpan bonusTime = Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[x].DecliningBonusTime.FullBonus;
                                // Only the highest reached level declines, and lower reached
                                // levels keep their full bonus.
                                if (x == currentLevelPtr - 1)
                                {
                                    // Without a finish time the highest level's bonus is zero, but
                                    // it still gets a map entry and a note.
                                    if (!getSplitTotal().FinishTime.HasValue)
                                    {
                                        notes.Add("No finish");
                                        bonusTime = TimeSpan.Zero;
                                    }
                                    else
                                    {
                                        // Example: FullBonus 10 minutes, FullBonusAt 60 minutes
                                        // and a finish at 63 minutes give taken = 3 minutes and a
                                        // bonus of 7 minutes. A finish at 55 minutes gives a
                                        // negative value, so the full 10 minutes stay.
                                        TimeSpan taken = getSplitTotal().FinishTime.Value - Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[x].DecliningBonusTime.FullBonusAt;

                                        if (taken >= TimeSpan.Zero)
                                        {
                                            notes.Add("Declined " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, taken));
                                            bonusTime -= taken;
                                            // Clamps at zero. With a finish at 75 minutes, taken
                                            // is 15 minutes and 10 - 15 = -5 becomes 0.
                                            if (bonusTime < TimeSpan.Zero)
                                            {
                                                bonusTime = TimeSpan.Zero;
                                            }
                                        }
                                    }
                                }
                                // A level that declined to zero is still added, so its export
                                // column shows a zero bonus.
                                levelToBonus.Add(x, bonusTime);
                            }
                        }
                        
                        // The split is skipped only when no reached level has a declining bonus
                        // setting.
                        if (notes.Count > 0 || levelToBonus.Count > 0)
                        {
                            createSplitForAdjustment(Result,
                                "Levels Complete Bonus",
                                false,
                                delegate(SplitWorking split)
                                {
                                    // Labels the split with the name of the highest reached level,
                                    // before any decline or no-finish notes.
                                    split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[currentLevelPtr - 1].Name);
                                    foreach (string note in notes) split.AddNote(note);
                                    // Each level's bonus gets its own ResultDetail on the same
                                    // split and is stored by level index, where ExportColumns
                                    // reads it.
                                    foreach (int level in levelToBonus.Keys)
                                    {
                                        ResultDetail bonus = new ResultDetail(split);
                                        bonus.AddBonusTime(levelToBonus[level]);
                                        levelBonusesGained[level] = bonus;
                                    }
                                });
                        }
                    }
                }

                /// <summary>
                /// Appends one elapsed-time column per timed control and one bonus group per points
                /// level to the base columns.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    // Walks the course variant's controls in their stored order, so the column
                    // order follows the course.
                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                    {
                        // A control gets a column only if it has a RunningOutOfTimeControl with a
                        // Time. The column is empty unless the entry gained that control.
                        if (courseControl.ComplexScoringConfig.RunningOutOfTimeControl != null && courseControl.ComplexScoringConfig.RunningOutOfTimeControl.Time != null)
                        {
                            columns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry,
                                controlsGained.Contains(courseControl) ? courseControl.ComplexScoringConfig.RunningOutOfTimeControl.Time.Value as TimeSpan? : null,
                                Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(courseControl)));
                        }
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null)
                    {
                        // Covers every configured level, not just the reached ones, so every
                        // entry's export has the same columns. Unreached levels use whatever
                        // levelBonusesGained holds at that index.
                        for (int x = 0; x < Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level.Length; x++)
                        {
                            columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, levelBonusesGained[x], Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[x].Name, false));
                        }
                    }

                    return columns.ToArray();
                }
            }

            /// <summary>
            /// Passes each processing step to a RalriTroResultComponent and adds the component's
            /// footer lines and export columns after the base ones.
            /// </summary>
            private class RalriTroResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Created in InitaliseStorage. Every other member calls through it, so storage
                /// must be set up before any punch is processed.
                /// </summary>
                private RalriTroResultComponent component;

                public RalriTroResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    // The component is built from the course variant and then given the course's
                    // ralritro settings. ProcessorApplies guarantees those settings are not null
                    // here.
                    component = new RalriTroResultComponent(Result.CourseVariant);
                    component.ChangeSettings(Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings);
                }

                /// <summary>
                /// Validity of each split is decided entirely by the component.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return component.IsInvalid(split);
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    component.ProcessPunch(split);
                }

                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    // Passes Result explicitly because the component is called with the working
                    // result on every step after punch processing.
                    component.AfterAllPunches(Result, getSplitTotal, createSplitForAdjustment);
                }

                /// <summary>
                /// The total comes from the component alone, and the base calculation is not
                /// consulted here.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    return component.CalculateTotal(splitFinal);
                }

                /// <summary>
                /// Base footer lines come first, then the component's lines.
                /// </summary>
                public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    List<FooterLine> footer = new List<FooterLine>(base.PrintFooter(splitTotal));
                    footer.AddRange(component.PrintFooter(Result, splitTotal));
                    return footer.ToArray();
                }

                /// <summary>
                /// Base columns come first, then the component's columns.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    columns.AddRange(component.ExportColumns(Result, entry, splitTotal));
                    return columns.ToArray();
                }
            }

            /// <summary>
            /// Scores a build course: success comes from a success-control punch or a matching
            /// manual value. It can also hold back the finish by the ralritro close time and add
            /// speed, ranking, visit and manual-value bonuses.
            /// </summary>
            private class BuildResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Converts a matching manual-value range's bonus or penalty setting into a
                /// ResultDetailTotal.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private TimeBandControlResultCompenent timeBandResultComponent;
                private NumberOfVisitsResultComponent numberOfVisitsResultComponent;

                /// <summary>
                /// Set by a valid punch at a build success control, or by a matching manual value
                /// range marked Success. Once set it is never cleared for this result.
                /// </summary>
                private bool succeeded;
                /// <summary>
                /// Counts valid punches at build visit controls, repeats included.
                /// </summary>
                private int numVisits;
                /// <summary>
                /// Long name of the most recent valid visit control punched, passed to the
                /// number-of-visits component.
                /// </summary>
                private string visitControlDescription;

                /// <summary>
                /// Set only on the success path with a finish time and time bands; it stays null
                /// otherwise and is exported as such.
                /// </summary>
                private ResultDetailTotal speedBonus;
                /// <summary>
                /// Set only when success, a finish time and RankingTime are all present. Exports
                /// check it for null before reading its position or bonus.
                /// </summary>
                private RankingTimeResultComponent rankComponent;

                /// <summary>
                /// Total of the bonuses from matching manual-value ranges. It stays null until a
                /// received manual value is processed.
                /// </summary>
                private ResultDetailTotal manualValueBonus;
                /// <summary>
                /// True once the received flag is confirmed. It separates waiting for a manual
                /// value from a real failure.
                /// </summary>
                private bool manualValueReceived;

                public BuildResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings != null;
                    }
                }

                /// <summary>
                /// Resets every component and flag so results never share state across entries.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    timeBandResultComponent = new TimeBandControlResultCompenent();
                    numberOfVisitsResultComponent = new NumberOfVisitsResultComponent();
                    succeeded = false;
                    numVisits = 0;
                    visitControlDescription = string.Empty;
                    speedBonus = null;
                    rankComponent = null;
                    manualValueBonus = null;
                    manualValueReceived = false;
                }

                /// <summary>
                /// Build scoring never marks a split invalid by itself.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Checks the finish time against the close time first, then records success and
                /// visit punches from valid splits.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // The finish-clamp check below runs only on the finish split, and only when
                    // LongestTimeIsClose is enabled.
                    if (split.CourseControl.Number == CourseControl.FinishControlNumber && Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.LongestTimeIsClose)
                    {
                        // The clamp needs both a finish time and ralritro settings,
                        // because the close time comes from those settings.
                        if (split.FinishTime != null && Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings != null)
                        {
                            // Example: a finish at 130 minutes with a close time of 120 minutes is
                            // adjusted to 120 minutes. A finish at or before the close time is
                            // left as it is.
                            if (split.FinishTime.Value > RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close))
                            {
                                split.FinishTimeAdjust(RalriTroResultComponent.CloseTime(Result, Result.CourseVariant.Course.ComplexScoringConfig.RalriTroSettings.Close));
                            }
                        }
                    }
                    // Invalid splits never count toward success or visits.
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.BuildSuccessControl != null)
                    {
                        succeeded = true;
                    }
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.BuildVisitControl != null)
                    {
                        numVisits++;
                        // Overwritten on each visit, so only the last visit control's name is
                        // kept.
                        visitControlDescription = Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(split.CourseControl);
                    }
                }

                private bool Success
                {
                    get
                    {
                        return succeeded;
                    }
                }

                /// <summary>
                /// Creates the manual-value split first, because the failure and success branches
                /// below read the succeeded and manualValueReceived flags its callback can set.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    // The split is named after the manual value field. It is created even when the
                    // value has not been received yet, and then carries only a note.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues != null)
                    {
                        createSplitForAdjustment.Invoke(Result, CommonFunctions.FormatEnumName(Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueField), false,
                            delegate(SplitWorking split)
                            {
                                // The received flag must be a ManualValueBoolean set to true. A
                                // missing or differently typed value counts as not received.
                                ManualValueBoolean platMarshall = Result.Entry.GetManualValue(Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueFieldForReceived) as ManualValueBoolean;

                                // Returning early leaves manualValueReceived false and
                                // manualValueBonus null, which CalculateTotal and the failure
                                // check depend on.
                                if (platMarshall == null || !platMarshall.Value)
                                {
                                    split.AddNote("Not received yet");
                                    return;
                                }
                                manualValueReceived = true;

                                // A missing or non-decimal value is scored as 0, so a range that
                                // covers 0 can still match.
                                decimal plate = 0;
                                ManualValueDecimal plateDecimal = Result.Entry.GetManualValue(Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueField) as ManualValueDecimal;
                                if (plateDecimal != null)
                                {
                                    plate = plateDecimal.Value;
                                }

                                split.AddNote(plate.ToString());

                                // Every matching range adds to the total, because the loop does
                                // not stop at the first match.
                                List<ResultDetailTotal> totaliser = new List<ResultDetailTotal>();
                                foreach (BuildManualValue build in Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues.BuildManualValue)
                                {
                                    // Both ends are inclusive. Example: a value of 7 matches
                                    // ranges 0 to 10 and 7 to 7, but not 8 to 12. A value of 5
                                    // matches both 0 to 5 and 5 to 9.
                                    if (build.ValueFrom <= plate && build.ValueTo >= plate)
                                    {
                                        if (build.Success)
                                        {
                                            succeeded = true;
                                        }

                                        // A matching range without a bonus or penalty can still
                                        // set success without adding to the total.
                                        if (build.BonusPenaltyTimeOrPoints != null)
                                        {
                                            totaliser.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, build.BonusPenaltyTimeOrPoints));
                                        }
                                    }
                                }

                                // Created even when no range matched, giving a total built from an
                                // empty array rather than null.
                                manualValueBonus = new ResultDetailTotal(Result, totaliser.ToArray());
                            }
                        );
                    }

                    // With manual values configured and not yet received, no failure split is
                    // added. The entry is held as pending, and CalculateTotal handles that case.
                    if (!Success)
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues == null || manualValueReceived)
                        {
                            createSplitForAdjustment.Invoke(Result, "Failed", false, 
                            delegate(SplitWorking split)
                            {
                                new ResultDetail(split).Fail();
                            }
                        );
                        }
                    }

                    // Every success bonus below also needs a finish time, so a successful entry
                    // without a finish gets none of them.
                    if (Success)
                    {
                        if (getSplitTotal().FinishTime != null)
                        {
                            if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.TimeBandControl != null && Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.TimeBandControl.Length > 0)
                            {
                                createSplitForAdjustment.Invoke(Result, "Speed Bonus", false, 
                                    delegate(SplitWorking split)
                                    {
                                        // Reads the finish time inside the callback and stores the
                                        // component's result for export.
                                        speedBonus = timeBandResultComponent.ProcessPunch(split, getSplitTotal().FinishTime.Value, Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.TimeBandControl);
                                    }
                                );
                            }

                            // The ranking is only registered here and its position is worked out
                            // later by the coordinator, so the split gets just a note.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.RankingTime != null)
                            {
                                rankComponent = RankingTimeResultComponent.AddToRankingCoordinator(Result, "Build Success Ranking", Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.RankingTime, getSplitTotal().FinishTime.Value);
                                createSplitForAdjustment.Invoke(Result, "Build Success Ranking", false,
                                    delegate(SplitWorking split)
                                    {
                                        split.AddNote("Ranked later");
                                    }
                                );
                            }

                            // Uses the count and the last visit description gathered in
                            // ProcessPunch.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.NumberOfVisits != null)
                            {
                                numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.NumberOfVisits, numVisits, visitControlDescription);
                            }
                        }
                    }
                }

                /// <summary>
                /// Keeps the base total unless the entry is not yet successful and still waiting
                /// for its manual value. In that case the total is replaced by a ModifyTime built
                /// from null.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    ModifyTime time = base.CalculateTotal(splitFinal);

                    if (!Success && Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues != null && !manualValueReceived)
                    {
                        time = new ModifyTime(null);
                    }

                    return time;
                }

                /// <summary>
                /// Always adds a success column. The speed, ranking, visit and manual-value columns
                /// are added only when their settings exist, so column sets match across entries on
                /// the same course.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    columns.Add(new ExportColumnString(entry, Success.ToString(), "Build Success"));
                    if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.TimeBandControl != null && Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.TimeBandControl.Length > 0)
                    {
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, speedBonus, "Build Speed Bonus", false));
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.RankingTime != null)
                    {
                        // Position and bonus are empty when the entry never reached the ranking
                        // step.
                        columns.Add(new ExportColumnPosition(entry, rankComponent != null ? rankComponent.Position : null, "Build Position"));
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rankComponent != null ? rankComponent.Bonus : null, "Build Position Bonus", false));
                    }

                    if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.NumberOfVisits != null)
                    {
                        columns.Add(new ExportColumnInt(entry, numVisits, "Build Visits"));
                    }

                    // The bonus column header includes the manual value field name.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues != null)
                    {
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, manualValueBonus, "Build " + Result.CourseVariant.Course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueField + " Bonus", false));
                    }

                    return columns.ToArray();
                }
            }

            /// <summary>
            /// Scores control sets. Each control type keeps the value of its first recorded visit,
            /// and a set completes when every type it lists was recorded with the required value.
            /// Punches at set controls after a valid finish-set punch are not recorded.
            /// </summary>
            private class ControlSetResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Converts each completed set's bonus or penalty setting into a ResultDetailTotal.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyControlComponent;

                /// <summary>
                /// Maps a control type to the value recorded on its first visit. An empty string
                /// marks a type locked by an invalid punch.
                /// </summary>
                private Dictionary<string, string> controlSetControlTypesToValues;
                /// <summary>
                /// Becomes true on the first valid punch at a finish-set control. Set-control
                /// punches after that are not recorded.
                /// </summary>
                private bool controlSetFinishDipped;

                /// <summary>
                /// complete and bonusAchieved are parallel to the configured ControlSet array, with
                /// one slot per set.
                /// </summary>
                private bool[] complete;
                private ResultDetailTotal[] bonusAchieved;

                public ControlSetResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings != null;
                    }
                }

                /// <summary>
                /// Sizes the per-set arrays from the configured sets and clears the recorded types
                /// and the finish flag for this result.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyControlComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    controlSetControlTypesToValues = new Dictionary<string, string>();
                    controlSetFinishDipped = false;
                    complete = new bool[Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length];
                    bonusAchieved = new ResultDetailTotal[Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length];
                    for (int x = 0; x < Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length; x++)
                    {
                        complete[x] = false;
                        bonusAchieved[x] = null;
                    }
                }

                /// <summary>
                /// Control-set scoring never marks a split invalid by itself.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Records set-control visits before checking the finish flag, so a punch at a
                /// control that is both sets the value first and then stops later recording.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {

                    if (split.CourseControl.ComplexScoringConfig.ControlSetControl != null)
                    {
                        // After the finish dip, the punch only gets the configured note and does
                        // not change any recorded value.
                        if (controlSetFinishDipped)
                        {
                            if (!string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.NoteForAlreadyFinished))
                            {
                                split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.NoteForAlreadyFinished);
                            }
                        }
                        else
                        {
                            // The first record for a type wins. A later punch at the same type,
                            // valid or not, only gets a note.
                            if (controlSetControlTypesToValues.ContainsKey(split.CourseControl.ComplexScoringConfig.ControlSetControl.Type))
                            {
                                split.AddNote("Already visited " + split.CourseControl.ComplexScoringConfig.ControlSetControl.Type);
                            }
                            else if (!split.Invalid)
                            {
                                // A valid first visit records the control's value for its type.
                                controlSetControlTypesToValues.Add(split.CourseControl.ComplexScoringConfig.ControlSetControl.Type, split.CourseControl.ComplexScoringConfig.ControlSetControl.Value);
                            }
                            else if (Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.InstantFailForInvalidPunch)
                            {
                                // With InstantFailForInvalidPunch, an invalid first visit records
                                // an empty string. That blocks later visits to the type and fails
                                // any set that needs a non-empty value for it. Without the flag
                                // the invalid punch is ignored, and a later valid punch can still
                                // record.
                                controlSetControlTypesToValues.Add(split.CourseControl.ComplexScoringConfig.ControlSetControl.Type, string.Empty);
                            }
                        }
                    }

                    // Only a valid punch ends recording.
                    if (split.CourseControl.ComplexScoringConfig.ControlSetFinishControl != null && !split.Invalid)
                    {
                        controlSetFinishDipped = true;
                    }
                }

                /// <summary>
                /// Checks every configured set against the recorded values and adds a split for
                /// each completed one. Several sets can complete for the same entry. If none
                /// complete and a note is configured, it adds an incomplete note.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    for (int controlSetPtr = 0; controlSetPtr < Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length; controlSetPtr++)
                    {
                        ControlSet controlSet = Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet[controlSetPtr];
                        // Starts as true, so a set that lists no controls counts as fulfilled.
                        bool fulfilled = true;
                        foreach (ControlSetControl control in controlSet.ControlSetControl)
                        {
                            // Values must match exactly. Example: a set needs A = "red" and B =
                            // "blue". Recorded A = "red" and B = "green" fails on B, and a missing
                            // B fails too.
                            if (!controlSetControlTypesToValues.ContainsKey(control.Type) || controlSetControlTypesToValues[control.Type] != control.Value)
                            {
                                fulfilled = false;
                                break;
                            }
                        }
                        if (fulfilled)
                        {
                            string desc;
                            // The split is named after the set's own note, or the shared
                            // description when that note is empty.
                            if (!string.IsNullOrEmpty(controlSet.Note))
                            {
                                desc = controlSet.Note;
                            }
                            else
                            {
                                desc = Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.Description;
                            }
                            createSplitForAdjustment.Invoke(Result, desc, false,
                                delegate(SplitWorking split)
                                {
                                    // Marks the set complete and stores its bonus by index, where
                                    // AnyComplete, CalculateTotal and ExportColumns read them.
                                    split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet[controlSetPtr].Note);
                                    bonusAchieved[controlSetPtr] = bonusPenaltyControlComponent.ProcessPunch(split, null, controlSet.BonusPenaltyTimeOrPoints);
                                    complete[controlSetPtr] = true;
                                }
                            );
                        }
                    }

                    // AnyComplete reads the flags set in the callbacks above.
                    if (!AnyComplete && !string.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.NoteForIncomplete))
                    {
                        createSplitForAdjustment.Invoke(Result, Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.Description, false,
                                delegate(SplitWorking split)
                                {
                                    split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.NoteForIncomplete);
                                }
                            );
                    }
                }

                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    ModifyTime modTime = base.CalculateTotal(splitFinal);
                    // When no set completed and TimeForIncomplete is configured, that fixed time
                    // replaces the base total entirely.
                    if (!AnyComplete && Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.TimeForIncomplete != null)
                    {
                        modTime = new ModifyTime(Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.TimeForIncomplete.Value);
                    }

                    return modTime;
                }

                /// <summary>
                /// True if at least one configured set was completed in AfterAllPunches. It is
                /// false when no sets are configured.
                /// </summary>
                private bool AnyComplete
                {
                    get
                    {
                        foreach (bool result in complete)
                        {
                            if (result) return true;
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Collects each distinct control-set type on the course variant, in the order it
                /// first appears among the controls.
                /// </summary>
                private string[] GetListOfTypes()
                {
                    List<string> types = new List<string>();

                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        // The Contains check on the list keeps the first occurrence and drops
                        // duplicates.
                        if (control.ComplexScoringConfig.ControlSetControl != null && !types.Contains(control.ComplexScoringConfig.ControlSetControl.Type))
                        {
                            types.Add(control.ComplexScoringConfig.ControlSetControl.Type);
                        }
                    }

                    return types.ToArray();
                }

                /// <summary>
                /// Appends a completion flag and bonus group for each configured set, then one
                /// column per control type with the recorded value.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    for (int controlSetPtr = 0; controlSetPtr < Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length; controlSetPtr++)
                    {
                        // Headers use each set's note, so sets with the same note produce
                        // duplicate headers.
                        columns.Add(new ExportColumnString(entry, complete[controlSetPtr].ToString(), Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet[controlSetPtr].Note + " Complete"));
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, bonusAchieved[controlSetPtr], Result.CourseVariant.Course.ComplexScoringConfig.ControlSetSettings.ControlSet[controlSetPtr].Note + " Bonus", false));
                    }

                    foreach (string type in GetListOfTypes())
                    {
                        // Unvisited types export as empty, the same as types locked by an invalid
                        // punch.
                        columns.Add(new ExportColumnString(entry, controlSetControlTypesToValues.ContainsKey(type) ? controlSetControlTypesToValues[type] : string.Empty, type));
                    }

                    return columns.ToArray();
                }
            }
        }
    }
}
