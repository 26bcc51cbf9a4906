/*
 * Scores several optional parts of a complex-scoring course, one nested processor per part: relay
 * legs, build success, control sets, a finish bonus under a course time limit, a component-driven
 * part, and export columns for running-out-of-time controls. Each processor reports through
 * ProcessorApplies whether its part is configured on Result.course. It then gathers state from the
 * punches one at a time, adds extra ResultLines with no punch in AfterAllPunches, and may
 * overwrite Result.timeResult in CalcFinalResult. The PrintFooter and ExportColumns properties
 * only read the fields that those steps filled in, so they show meaningful values only after punch
 * processing has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Class to combine all data about a complex scoring result in one place.
    /// </summary>
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class RunningOutOfTimeResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Adds one elapsed-time column for each course control that has a
                /// RunningOutOfTimeControl with a Time set. It then adds one result-detail column
                /// for each configured points level, reading levelBonusesGained by the same index
                /// as the Level array, so that list must hold at least as many entries as there are
                /// levels.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.RunningOutOfTimeControl != null && control.ComplexScoringConfig.RunningOutOfTimeControl.Time.HasValue)
                            {
                                // The cell shows the control's configured time only if the entrant
                                // gained that control, and is blank otherwise. For example, a
                                // control worth 5:00 shows 5:00 when it is in controlsGained and
                                // null when it is not.
                                TimeSpan? gained = controlsGained.Contains(control) ? control.ComplexScoringConfig.RunningOutOfTimeControl.Time : null;
                                columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, gained, Result.course.Event.ControlNamingModel.CourseControlNameShort(control), null));
                            }
                        }
                        if (Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null)
                        {
                            // The columns follow the order of the Level array, and each column is
                            // headed with that level's Name.
                            for (int i = 0; i < Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level.Length; i++)
                            {
                                columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, levelBonusesGained[i], Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[i].Name, false));
                            }
                        }
                        return columns.ToArray();
                    }
                }
            }

            /// <summary>
            /// A thin adapter that passes every lifecycle step to a single RalriTroResultComponent,
            /// adding no scoring logic of its own.
            /// </summary>
            private class RalriTroResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Created in InitaliseStorage, and used by every other member, so InitaliseStorage
                /// must run before any punch, footer or export call or those calls hit a null
                /// component.
                /// </summary>
                private RalriTroResultComponent component;

                public RalriTroResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.RalriTroSettings != null; }
                }

                public override void InitaliseStorage()
                {
                    component = new RalriTroResultComponent();
                    // The course's current RalriTro settings are handed to a fresh component on
                    // each initialisation, so no state carries over from an earlier scoring pass.
                    component.ChangeSettings(Result.course.ComplexScoringConfig.RalriTroSettings);
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    // Validity is judged at the latest time of the punch, as returned by
                    // MaxPunchTime with false.
                    return component.IsInvalid(Result, line, punch.Control, MaxPunchTime(punch, false));
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    component.ProcessPunch(Result, line, punch, invalid);
                }

                public override void AfterAllPunches()
                {
                    component.AfterAllPunches(Result);
                }

                public override void CalcFinalResult()
                {
                    component.CalcFinalResult(Result);
                }

                public override string[][] PrintFooter
                {
                    get
                    {
                        // The base footer rows come first and the component's rows are appended
                        // after them.
                        List<string[]> footer = new List<string[]>(base.PrintFooter);
                        footer.AddRange(component.PrintFooter(Result));
                        return footer.ToArray();
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        columns.AddRange(component.ExportColumns(Result));
                        return columns.ToArray();
                    }
                }
            }

            /// <summary>
            /// Works out a team time as the sum of the leg times. Leg 1 counts from zero, and a
            /// punch at a leg's end control both finishes that leg and starts the next one.
            /// </summary>
            private class RelayResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Keyed by leg number from 1 to NumberLegs. A null value means that start or
                /// finish has not been seen yet.
                /// </summary>
                private Dictionary<int, TimeSpan?> legStartTimes = new Dictionary<int, TimeSpan?>();
                private Dictionary<int, TimeSpan?> legFinishTimes = new Dictionary<int, TimeSpan?>();

                public RelayResultProcessor(ComplexScoringResult result) : base(result)
                {
                    // The guard stops RelaySettings.NumberLegs from being read when RelaySettings
                    // is null, in which case both dictionaries stay empty.
                    if (ProcessorApplies)
                    {
                        for (int leg = 1; leg <= Result.course.ComplexScoringConfig.RelaySettings.NumberLegs; leg++)
                        {
                            legStartTimes.Add(leg, null);
                            legFinishTimes.Add(leg, null);
                        }
                        // The first leg has no handover punch before it, so its start is fixed at
                        // zero while the later legs get their starts from end-leg punches.
                        legStartTimes[1] = TimeSpan.Zero;
                    }
                }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.RelaySettings != null; }
                }

                /// <summary>
                /// Example with two legs: leg 1 finishes at 30:00 from a start of 0. The handover
                /// punch spans 30:00 to 30:05, so leg 2 starts at 30:05 and finishes at 55:05. The
                /// total is 30:00 + 25:00 = 55:00, so the time inside the handover punch is not
                /// counted.
                /// </summary>
                public override void CalcFinalResult()
                {
                    // The base result is computed first and then replaced here by the relay total
                    // or null.
                    base.CalcFinalResult();
                    TimeSpan total = TimeSpan.Zero;
                    bool incomplete = false;
                    // The order of the legs does not matter for the sum, but a single leg with no
                    // start or no finish stops the loop and leaves the team with no time.
                    foreach (int leg in legStartTimes.Keys)
                    {
                        if (!legStartTimes[leg].HasValue || !legFinishTimes[leg].HasValue)
                        {
                            incomplete = true;
                            break;
                        }
                        total += legFinishTimes[leg].Value - legStartTimes[leg].Value;
                    }
                    // An incomplete relay and a disqualified team are treated the same way: the
                    // time result is cleared to null instead of showing a partial total.
                    if (incomplete || Result.Disqualified)
                    {
                        Result.timeResult = null;
                        return;
                    }
                    Result.timeResult = total;
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    // Punches that are already invalid are ignored completely. A repeated valid
                    // punch at the same end-leg control overwrites the finish with the later
                    // punch's time.
                    if (!alreadyInvalid && punch.Control.ComplexScoringConfig.RelayEndLegControl != null)
                    {
                        int legNumber = punch.Control.ComplexScoringConfig.RelayEndLegControl.LegNumber;
                        // A leg finishes at the latest time of the punch but the next leg starts
                        // at its earliest time, which is why the leg times can leave a gap between
                        // them.
                        legFinishTimes[legNumber] = MaxPunchTime(punch, false);
                        if (legStartTimes[legNumber].HasValue)
                        {
                            // The note shows the leg's elapsed time only when that leg already has
                            // a start. A leg whose previous end-leg punch is missing therefore
                            // gets no note.
                            line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(MaxPunchTime(punch, false) - legStartTimes[legNumber].Value));
                        }
                        // The last leg has no following leg to start, so only legs below
                        // NumberLegs hand over.
                        if (legNumber < Result.course.ComplexScoringConfig.RelaySettings.NumberLegs)
                        {
                            legStartTimes[legNumber + 1] = MinPunchTime(punch, false);
                        }
                    }
                    return false;
                }

                public override string[][] PrintFooter
                {
                    get
                    {
                        List<string[]> footer = new List<string[]>(base.PrintFooter);
                        // The footer reads TimeResult, so it shows the value left by
                        // CalcFinalResult, including the null case for an incomplete or
                        // disqualified team.
                        footer.Add(new string[] { "Team Time", Result.course.Event.CombinedEvent.FormatTimespanElapsed(Result.TimeResult) });
                        return footer.ToArray();
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        // Adds the team total first, then one "Leg No n" column per leg in key
                        // order. A leg column is blank unless both its start and its finish are
                        // known.
                        columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, Result.TimeResult, "Team Time", null));
                        foreach (int leg in legStartTimes.Keys)
                        {
                            TimeSpan? legTime = legStartTimes[leg].HasValue && legFinishTimes[leg].HasValue
                                ? legFinishTimes[leg].Value - legStartTimes[leg].Value
                                : (TimeSpan?)null;
                            columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, legTime, "Leg No " + leg.ToString(), null));
                        }
                        return columns.ToArray();
                    }
                }
            }

            /// <summary>
            /// Decides build success from success-control punches and optional manual value ranges,
            /// counts visit-control punches, and then, only on success with a finish, adds a speed
            /// bonus, a ranking entry and a visit-count assessment. CalcFinalResult can cap the
            /// time at the RalriTro close time, or clear it while a manual value is still awaited.
            /// </summary>
            private class BuildResultProcessor : ResultProcessorBaseNew
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private TimeBandControlResultCompenent timeBandResultComponent;
                private NumberOfVisitsResultComponent numberOfVisitsResultComponent;
                /// <summary>
                /// Together with the fields below, this is reset in InitaliseStorage, so each
                /// scoring pass starts out unsuccessful with no visits.
                /// </summary>
                private bool succeeded;
                private int numVisits;
                /// <summary>
                /// Holds the long name of the most recently punched visit control. It is
                /// overwritten on every visit and passed to the visit-count processing.
                /// </summary>
                private string visitControlDescription;
                private ResultDetailTotal speedBonus;
                private RankingTimeResultComponent rankComponent;
                private ResultDetailTotal manualValueBonus;
                private bool manualValueReceived;

                public BuildResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.BuildSettings != null; }
                }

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

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    // This processor never treats a punch as invalid, but it still respects the
                    // invalid flag it receives from others.
                    return false;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    // Invalid punches count neither toward success nor toward the number of
                    // visits.
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.BuildSuccessControl != null)
                        {
                            succeeded = true;
                        }
                        if (punch.Control.ComplexScoringConfig.BuildVisitControl != null)
                        {
                            numVisits++;
                            visitControlDescription = Result.course.Event.ControlNamingModel.CourseControlNameLong(punch.Control);
                        }
                    }
                }

                /// <summary>
                /// Success can also be set by a matching manual value range in AfterAllPunches, so
                /// it is only final once that method has run.
                /// </summary>
                private bool Success
                {
                    get { return succeeded; }
                }

                public override void AfterAllPunches()
                {
                    // The manual value step runs first so that a range marked Success can change
                    // the checks for failure and bonuses further down this method.
                    if (Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues != null)
                    {
                        ResultLine manualLine = new ResultLine(Result, null, false);
                        manualLine.DescriptionForNoPunch = GaldaVio.Base.CommonFunctions.FormatEnumName(Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueField);
                        ManualValue.ManualValueBoolean received = Result.entry.GetManualValue(Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueFieldForReceived) as ManualValue.ManualValueBoolean;
                        // A received flag that is missing, of another type, or false leaves the
                        // value unassessed: the line only says it is not received yet, and
                        // manualValueReceived stays false.
                        if (received == null || !received.Value)
                        {
                            manualLine.AddNote("Not received yet");
                        }
                        else
                        {
                            manualValueReceived = true;
                            // When the decimal value is missing or of another type, it is assessed
                            // as 0.
                            decimal value = 0m;
                            ManualValue.ManualValueDecimal manualValue = Result.entry.GetManualValue(Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueField) as ManualValue.ManualValueDecimal;
                            if (manualValue != null)
                            {
                                value = manualValue.Value;
                            }
                            manualLine.AddNote(value.ToString());
                            List<ResultDetailTotal> bonuses = new List<ResultDetailTotal>();
                            foreach (ComplexScoringConfig.BuildManualValue buildValue in Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues.BuildManualValue)
                            {
                                // Both ends of each range are inclusive and every matching range
                                // applies. For example, with ranges 0–5 and 5–10, a value of 7
                                // matches only the second range, while a value of 5 matches both
                                // and collects both bonuses.
                                if (buildValue.ValueFrom <= value && buildValue.ValueTo >= value)
                                {
                                    if (buildValue.Success)
                                    {
                                        succeeded = true;
                                    }
                                    if (buildValue.BonusPenaltyTimeOrPoints != null)
                                    {
                                        bonuses.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, manualLine, null, buildValue.BonusPenaltyTimeOrPoints, null));
                                    }
                                }
                            }
                            // Combines the bonuses of all matching ranges into one total for
                            // export. The total is built even when no range matched.
                            manualValueBonus = new ResultDetailTotal(Result, bonuses.ToArray());
                        }
                        // The manual line is added whether or not the value was received, so the
                        // "Not received yet" note is visible.
                        Result.AddLine(manualLine);
                    }
                    if (!Success)
                    {
                        // Failure is recorded only when no manual value is configured or the value
                        // has arrived. While a manual value is awaited, no failing detail is
                        // added, so the entrant is not failed early.
                        if (Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues == null || manualValueReceived)
                        {
                            ResultLine failedLine = new ResultLine(Result, null, false);
                            failedLine.DescriptionForNoPunch = "Failed";
                            new ResultDetail(Result, failedLine).Fail();
                            Result.AddLine(failedLine);
                        }
                    }
                    // The speed bonus, the ranking and the visit count all need both success and a
                    // finish time, because they are measured from the finish time.
                    if (Success && Result.finishTime.HasValue)
                    {
                        if (Result.course.ComplexScoringConfig.BuildSettings.TimeBandControl != null && Result.course.ComplexScoringConfig.BuildSettings.TimeBandControl.Length != 0)
                        {
                            ResultLine speedLine = new ResultLine(Result, null, false);
                            speedLine.DescriptionForNoPunch = "Speed Bonus";
                            speedBonus = timeBandResultComponent.ProcessPunch(Result, speedLine, Result.finishTime.Value, Result.course.ComplexScoringConfig.BuildSettings.TimeBandControl);
                            Result.AddLine(speedLine);
                        }
                        if (Result.course.ComplexScoringConfig.BuildSettings.RankingTime != null)
                        {
                            // The position and its bonus are only decided later by the ranking
                            // coordinator, so for now the line just notes "Ranked later". The
                            // export reads the component's Position and Bonus.
                            rankComponent = RankingTimeResultComponent.AddToRankingCoordinator(Result, "Build Success Ranking", Result.course.ComplexScoringConfig.BuildSettings.RankingTime, Result.finishTime.Value, null);
                            ResultLine rankLine = new ResultLine(Result, null, false);
                            rankLine.DescriptionForNoPunch = "Build Success Ranking";
                            rankLine.AddNote("Ranked later");
                            Result.AddLine(rankLine);
                        }
                        if (Result.course.ComplexScoringConfig.BuildSettings.NumberOfVisits != null)
                        {
                            numberOfVisitsResultComponent.ProcessNumberOfVisits(Result, Result.course.ComplexScoringConfig.BuildSettings.NumberOfVisits, numVisits, visitControlDescription, null);
                        }
                    }
                }

                public override void CalcFinalResult()
                {
                    // All five conditions must hold. Example: Close is 60:00, the finish is 65:00,
                    // the time bonus is 2:00 and the time penalty is 1:00, so the time result
                    // becomes 60:00 − 2:00 + 1:00 = 59:00.
                    if (Success && Result.course.ComplexScoringConfig.BuildSettings.LongestTimeIsClose && Result.finishTime.HasValue && Result.course.ComplexScoringConfig.RalriTroSettings != null && Result.finishTime.Value > Result.course.ComplexScoringConfig.RalriTroSettings.Close)
                    {
                        ResultDetailTotal totals = Result.ResultDetailTotals;
                        Result.timeResult = Result.course.ComplexScoringConfig.RalriTroSettings.Close;
                        if (totals.TimeBonus.HasValue)
                        {
                            Result.timeResult = Result.timeResult - totals.TimeBonus.Value;
                        }
                        if (totals.TimePenalty.HasValue)
                        {
                            Result.timeResult = Result.timeResult + totals.TimePenalty.Value;
                        }
                    }
                    // While a manual value is awaited and success is not yet reached, the time
                    // result is cleared so that no final time is shown.
                    if (!Success && Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues != null && !manualValueReceived)
                    {
                        Result.timeResult = null;
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        // Success is written as the text of a bool.
                        columns.Add(new ExportColumnString(Result.entryConcrete, Success.ToString(), "Build Success"));
                        if (Result.course.ComplexScoringConfig.BuildSettings.TimeBandControl != null && Result.course.ComplexScoringConfig.BuildSettings.TimeBandControl.Length != 0)
                        {
                            columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, speedBonus, "Build Speed Bonus", false));
                        }
                        if (Result.course.ComplexScoringConfig.BuildSettings.RankingTime != null)
                        {
                            // rankComponent stays null when the entrant was unsuccessful or had no
                            // finish time, so both ranking columns are then blank.
                            columns.Add(new ExportColumnPosition(Result.entryConcrete, rankComponent != null ? rankComponent.Position : null, "Build Position"));
                            columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, rankComponent != null ? rankComponent.Bonus : null, "Build Position Bonus", false));
                        }
                        if (Result.course.ComplexScoringConfig.BuildSettings.NumberOfVisits != null)
                        {
                            // The visit count is exported whenever visits are configured, even for
                            // an unsuccessful entrant, because the counting happens during punch
                            // processing.
                            columns.Add(new ExportColumnInt(Result.entryConcrete, (int?)numVisits, "Build Visits"));
                        }
                        if (Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues != null)
                        {
                            columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, manualValueBonus, "Build " + Result.course.ComplexScoringConfig.BuildSettings.BuildManualValues.ManualValueField + " Bonus", false));
                        }
                        return columns.ToArray();
                    }
                }
            }

            /// <summary>
            /// Records one value per control-set type from the punches, and after the punches marks
            /// each configured set complete when every type/value pair in it matches. A completed
            /// set earns its bonus. If no set is complete, the processor can add a note line and
            /// force a fixed time.
            /// </summary>
            private class ControlSetResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Once a valid punch at the set-finish control is seen, later set-control punches
                /// no longer record values.
                /// </summary>
                private bool controlSetFinishDipped;

                /// <summary>
                /// This array and bonusAchieved run in parallel with the ControlSet array and are
                /// only created when control sets are configured.
                /// </summary>
                private bool[] complete;

                private ResultDetailTotal[] bonusAchieved;
            
                // Bonus and Penalty Components

                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyControlComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// Maps each type to the value chosen for it. The first recorded punch of a type
                /// wins, and later punches of that type only get a note.
                /// </summary>
                private Dictionary<string, string> controlSetControlTypesToValues = new Dictionary<string, string>();

                public ControlSetResultProcessor(ComplexScoringResult result) : base(result)
                {
                    // As in the relay processor, the guard avoids reading ControlSet when
                    // ControlSetSettings is null.
                    if (ProcessorApplies)
                    {
                        complete = new bool[Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length];
                        bonusAchieved = new ResultDetailTotal[Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length];
                        for (int i = 0; i < Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length; i++)
                        {
                            complete[i] = false;
                            bonusAchieved[i] = null;
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.ControlSetSettings != null; }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    ComplexScoringConfig.ControlSetControl setControl = punch.Control.ComplexScoringConfig.ControlSetControl;
                    if (setControl != null)
                    {
                        // The order of the checks matters: a finished entrant is ignored first,
                        // then a type already recorded, then a valid punch is recorded. An invalid
                        // punch reserves the type with an empty value only when
                        // InstantFailForInvalidPunch is set, and otherwise leaves the type open
                        // for a later valid punch.
                        if (controlSetFinishDipped)
                        {
                            if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.ControlSetSettings.NoteForAlreadyFinished))
                            {
                                line.AddNote(Result.course.ComplexScoringConfig.ControlSetSettings.NoteForAlreadyFinished);
                            }
                        }
                        else if (controlSetControlTypesToValues.ContainsKey(setControl.Type))
                        {
                            line.AddNote("Already visited " + setControl.Type);
                        }
                        else if (!alreadyInvalid)
                        {
                            controlSetControlTypesToValues.Add(setControl.Type, setControl.Value);
                        }
                        else if (Result.course.ComplexScoringConfig.ControlSetSettings.InstantFailForInvalidPunch)
                        {
                            // The empty value blocks any later punch of this type, and a set then
                            // matches only if the value it requires for this type is that same
                            // empty string.
                            controlSetControlTypesToValues.Add(setControl.Type, string.Empty);
                        }
                    }
                    // This check runs after the set-control handling, so a control that is both a
                    // set control and the set-finish control records its value before it closes
                    // recording.
                    if (punch.Control.ComplexScoringConfig.ControlSetFinishControl != null && !alreadyInvalid)
                    {
                        controlSetFinishDipped = true;
                    }
                    return false;
                }

                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    for (int i = 0; i < Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length; i++)
                    {
                        ComplexScoringConfig.ControlSet controlSet = Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet[i];
                        bool matched = true;
                        foreach (ComplexScoringConfig.ControlSetControl setControl in controlSet.ControlSetControl)
                        {
                            // A set matches only if every one of its controls has its type
                            // recorded with an equal value. Example: the set needs A=1 and B=2,
                            // but A=1 and B=3 were recorded, so the set does not match.
                            if (!controlSetControlTypesToValues.ContainsKey(setControl.Type) || controlSetControlTypesToValues[setControl.Type] != setControl.Value)
                            {
                                matched = false;
                                break;
                            }
                        }
                        if (matched)
                        {
                            ResultLine setLine = new ResultLine(Result, null, false);
                            if (!string.IsNullOrEmpty(controlSet.Note))
                            {
                                setLine.DescriptionForNoPunch = controlSet.Note;
                            }
                            else
                            {
                                setLine.DescriptionForNoPunch = Result.course.ComplexScoringConfig.ControlSetSettings.Description;
                            }
                            // When the finish control is required but was not punched, the line is
                            // still added with an optional note, but the set is not marked
                            // complete and earns no bonus.
                            if (Result.course.ComplexScoringConfig.ControlSetSettings.RequireControlSetFinishControl && !controlSetFinishDipped)
                            {
                                if (!string.IsNullOrEmpty(Result.course.ComplexScoringConfig.ControlSetSettings.NoteForNoControlSetFinish))
                                {
                                    setLine.AddNote(Result.course.ComplexScoringConfig.ControlSetSettings.NoteForNoControlSetFinish);
                                }
                            }
                            else
                            {
                                complete[i] = true;
                                if (controlSet.BonusPenaltyTimeOrPoints != null)
                                {
                                    bonusAchieved[i] = bonusPenaltyControlComponent.ProcessPunch(Result, setLine, null, controlSet.BonusPenaltyTimeOrPoints, null);
                                }
                            }
                            Result.AddLine(setLine);
                        }
                    }
                    // The incomplete line is added only when a note for that case is configured.
                    if (!AnyComplete && !string.IsNullOrEmpty(Result.course.ComplexScoringConfig.ControlSetSettings.NoteForIncomplete))
                    {
                        ResultLine incompleteLine = new ResultLine(Result, null, false);
                        incompleteLine.DescriptionForNoPunch = Result.course.ComplexScoringConfig.ControlSetSettings.Description;
                        incompleteLine.AddNote(Result.course.ComplexScoringConfig.ControlSetSettings.NoteForIncomplete);
                        Result.AddLine(incompleteLine);
                    }
                }

                public override void CalcFinalResult()
                {
                    base.CalcFinalResult();
                    // The fixed time replaces whatever the base calculation produced, and only
                    // applies when no set is complete and TimeForIncomplete has a value.
                    if (!AnyComplete)
                    {
                        if (Result.course.ComplexScoringConfig.ControlSetSettings.TimeForIncomplete.HasValue)
                        {
                            Result.timeResult = Result.course.ComplexScoringConfig.ControlSetSettings.TimeForIncomplete.Value;
                        }
                    }
                }

                /// <summary>
                /// True as soon as any set is complete, and false when no sets are configured.
                /// </summary>
                private bool AnyComplete
                {
                    get
                    {
                        foreach (bool setComplete in complete)
                        {
                            if (setComplete)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Lists each control-set type once, in the order its first control appears on the
                /// course, and is used for the per-type export columns.
                /// </summary>
                private string[] GetListOfTypes()
                {
                    List<string> types = new List<string>();
                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.ControlSetControl != null && !types.Contains(control.ComplexScoringConfig.ControlSetControl.Type))
                        {
                            types.Add(control.ComplexScoringConfig.ControlSetControl.Type);
                        }
                    }
                    return types.ToArray();
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        for (int i = 0; i < Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet.Length; i++)
                        {
                            // Adds two columns per set, complete and bonus, both headed with the
                            // set's Note. A set with no bonus gets a blank bonus cell.
                            columns.Add(new ExportColumnString(Result.entryConcrete, complete[i].ToString(), Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet[i].Note + " Complete"));
                            columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, bonusAchieved[i], Result.course.ComplexScoringConfig.ControlSetSettings.ControlSet[i].Note + " Bonus", false));
                        }
                        foreach (string type in GetListOfTypes())
                        {
                            // A type that was never recorded is exported as an empty string.
                            columns.Add(new ExportColumnString(Result.entryConcrete, controlSetControlTypesToValues.ContainsKey(type) ? controlSetControlTypesToValues[type] : string.Empty, type));
                        }
                        return columns.ToArray();
                    }
                }
            }

            /// <summary>
            /// Adds a finish bonus from the course time limit settings, but only for entrants who
            /// have not failed and have a finish time. ProcessorApplies is true only when
            /// BonusForSuccessOnly is set.
            /// </summary>
            private class CourseTimeLimitSuccessBonusResultProcessor : ResultProcessorBaseOld
            {
                private ResultDetailTotal finishBonus;
                private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();

                public CourseTimeLimitSuccessBonusResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.CourseTimeLimitSettings != null
                            && Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty != null
                            && Result.course.ComplexScoringConfig.CourseTimeLimitSettings.BonusForSuccessOnly;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    return false;
                }

                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    // Failed is read from the totals at this point, so only failures already
                    // recorded by earlier lines stop the bonus.
                    if (!Result.ResultDetailTotals.Failed && Result.finishTime.HasValue)
                    {
                        // The configured bonus/penalty entries are filtered with true, and the
                        // finish line is only built if any entry survives the filter.
                        ComplexScoringConfig.TimeLimitBonusOrPenalty[] bonuses = timeLimitBonusOrPenaltyResultComponent.FilterBonusOrPenalties(Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimitBonusOrPenalty, true);
                        if (bonuses.Length != 0)
                        {
                            ResultLine finishLine = new ResultLine(Result, null, false);
                            finishLine.DescriptionForNoPunch = "Finish Bonus";
                            // The selected entries are applied against the finish time and the
                            // course time limit. finishBonus stays null when no line is built,
                            // which leaves the export cell blank.
                            finishBonus = timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(Result, finishLine, bonuses, Result.finishTime.Value, Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit, null);
                            Result.AddLine(finishLine);
                        }
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        columns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, finishBonus, "Finish Bonus", false));
                        return columns.ToArray();
                    }
                }
            }

            private partial class GreatEscapeResultProcessor : ResultProcessorBaseOld
            {
                private int challengesCheckedUpTo;
            }
        }
    }
}
