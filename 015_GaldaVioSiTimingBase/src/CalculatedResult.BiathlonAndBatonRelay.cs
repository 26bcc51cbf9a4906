/*
 * Implements four course-scoring processors that share the ResultProcessorBase protocol:
 * manual-marking speed bonuses, biathlon start/lap/miss/finish scoring, baton relay leg timing,
 * and a running-out-of-time allowance. Each one reports through ProcessorApplies whether the
 * course configuration calls for it, and builds fresh per-run state in InitaliseStorage. IsInvalid
 * can flag a split using state left by earlier punches, and ProcessPunch skips any split already
 * marked Invalid while updating that state. The biathlon and baton relay processors then turn the
 * accumulated state into export columns, and the baton relay processor also returns a course total
 * from its leg times.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class ManualMarkingSpeedBonusResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// True as soon as any control of the course variant carries a manual-marking speed
                /// bonus configuration; a variant with no controls yields false.
                /// </summary>
                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.ManualMarkingSpeedBonusControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }

                }

                /// <summary>
                /// Replaces both helper components so that nothing from an earlier run carries
                /// over; the multiplier component is bound to this result.
                /// </summary>
                public override void InitaliseStorage()
                {
                    multiplierControlComponent = new MultiplierControlComponent(Result);
                    timeBandControlResultCompenent = new TimeBandControlResultCompenent();
                }

                /// <summary>
                /// This processor never invalidates a split; it only annotates splits and awards
                /// bonuses in ProcessPunch.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Every valid split is fed to the multiplier component, whether or not its control
                /// is marked. After that, only controls with a speed bonus configuration can earn
                /// the time-band bonus.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Called before GetMultiplier below, so the current punch is already in
                        // the multiplier component's state when the multiplier is read.
                        multiplierControlComponent.ProcessPunch(split, split.PunchTime());
                        if (split.CourseControl.ComplexScoringConfig.ManualMarkingSpeedBonusControl != null)
                        {
                            // The manual value is looked up by the configured name and cast to a
                            // boolean. A missing value, or a value of another type, gives null and
                            // is reported as not yet marked.
                            ManualValueBoolean vb = Result.Entry.GetManualValue(split.CourseControl.ComplexScoringConfig.ManualMarkingSpeedBonusControl.ManualValueName) as ManualValueBoolean;
                            if (vb == null)
                            {
                                // No bonus is awarded until a marker has entered a result;
                                // recalculating after the value is entered would award it.
                                split.AddNote("Marked later");
                            }
                            else if (!vb.Value)
                            {
                                // A control marked as wrong gets only the note and no bonus.
                                split.AddNote("Incorrect");
                            }
                            else if (!split.PunchTime().HasValue)
                            {
                                // A correct mark without a punch time cannot be placed in a time
                                // band, so it earns nothing.
                                split.AddNote("No punch time");
                            }
                            else
                            {
                                // Stays null when the configuration names no multiplier number, so
                                // the time-band component receives no multiplier in that case.
                                decimal? multiplier = null;
                                if (split.CourseControl.ComplexScoringConfig.ManualMarkingSpeedBonusControl.MultiplierNumber.HasValue)
                                {
                                    multiplier = multiplierControlComponent.GetMultiplier(split.CourseControl.ComplexScoringConfig.ManualMarkingSpeedBonusControl.MultiplierNumber.Value);
                                }
                                timeBandControlResultCompenent.ProcessPunch(
                                    split,
                                    split.PunchTime().Value,
                                    split.CourseControl.ComplexScoringConfig.ManualMarkingSpeedBonusControl.TimeBandControl,
                                    multiplier
                                    );
                            }
                        }
                    }
                }

            }

            /// <summary>
            /// Scores a biathlon course. Punching the start control opens the timed section, and
            /// lap controls are counted. Each miss-control punch adds a bonus or penalty, and the
            /// finish control both fixes the elapsed time and charges a penalty for each lap
            /// control short of the configured count.
            /// </summary>
            private class BiathlonResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Builds the result detail for miss penalties and for laps that were not
                /// completed.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                /// <summary>
                /// Number of valid lap-control punches so far; the finish compares it with the
                /// required lap count.
                /// </summary>
                private int lapControlsVisited;
                /// <summary>
                /// Punch time at the biathlon start control; null until a valid start is seen, or
                /// if the start punch had no time.
                /// </summary>
                private TimeSpan? startTime;
                /// <summary>
                /// Finish time minus start time; null until a finish punch with a time is processed
                /// after a timed start.
                /// </summary>
                private TimeSpan? timeTaken;
                /// <summary>
                /// One entry per missing lap, added when the finish is punched.
                /// </summary>
                private List<ResultDetailBase> lapControlPenalties;
                /// <summary>
                /// One entry per miss-control punch, in punch order.
                /// </summary>
                private List<ResultDetailBase> missPenalties;

                public BiathlonResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                /// <summary>
                /// True when any control of the variant is a biathlon finish control; start, lap
                /// and miss controls alone do not enable the processor.
                /// </summary>
                public override Boolean ProcessorApplies {
                    get
                    {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.BiathlonFinishControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }

                }

                /// <summary>
                /// Resets counters and lists so that each calculation run starts from an unstarted
                /// biathlon.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    lapControlsVisited = 0;
                    startTime = null;
                    timeTaken = null;
                    lapControlPenalties = new List<ResultDetailBase>();
                    missPenalties = new List<ResultDetailBase>();
                }

                /// <summary>
                /// Both checks can apply to one control, and the split is invalid if either fails.
                /// A second start is rejected once a start time exists. Lap, miss and finish
                /// punches are rejected before a start or after a finish.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    Boolean rval = false;
                    if (split.CourseControl.ComplexScoringConfig.BiathlonStartControl != null)
                    {
                        // A start punch without a time leaves startTime null, so a later start
                        // punch is still accepted here.
                        if (startTime.HasValue)
                        {
                            split.AddNote("Already started");
                            rval = true;
                        }
                    }
                    if (split.CourseControl.ComplexScoringConfig.BiathlonLapControl != null ||
                        split.CourseControl.ComplexScoringConfig.BiathlonMissControl != null ||
                        split.CourseControl.ComplexScoringConfig.BiathlonFinishControl != null)
                    {
                        if (!startTime.HasValue)
                        {
                            split.AddNote("Not started");
                            rval = true;
                        }
                        else if (timeTaken.HasValue)
                        {
                            split.AddNote("Already finished");
                            rval = true;
                        }
                    }

                    return rval;
                }


                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.BiathlonStartControl != null)
                        {
                            // Takes the punch time as it is, which may be null; later lap, miss
                            // and finish punches would then be flagged "Not started".
                            startTime = split.PunchTime();
                        }

                        if (split.CourseControl.ComplexScoringConfig.BiathlonLapControl != null)
                        {
                            lapControlsVisited++;
                        }

                        if (split.CourseControl.ComplexScoringConfig.BiathlonMissControl != null)
                        {
                            // The component's returned detail is kept so that misses can be
                            // totalled separately in the export.
                            missPenalties.Add(
                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                    split, 
                                    split.CourseControl,
                                    split.CourseControl.ComplexScoringConfig.BiathlonMissControl.BonusPenaltyTimeOrPoints
                                )
                            );
                        }
                        
                        // A finish control can also be a lap or miss control; those blocks above
                        // run first, so a lap counted on this same punch reduces the penalty
                        // count.
                        if (split.CourseControl.ComplexScoringConfig.BiathlonFinishControl != null)
                        {
                            if (split.PunchTime().HasValue && startTime.HasValue)
                            {
                                // Example: start at 10:05 and finish at 32:40 gives a biathlon
                                // time of 22:35.
                                timeTaken = split.PunchTime().Value - startTime.Value;
                            }
                            // Example: LapControls = 3 with one lap visited runs i = 2 and 3,
                            // adding two penalties. Visiting as many laps as required, or more,
                            // adds none.
                            if (lapControlsVisited < split.CourseControl.ComplexScoringConfig.BiathlonFinishControl.LapControls)
                            {
                                for (int i = lapControlsVisited+1; i <= split.CourseControl.ComplexScoringConfig.BiathlonFinishControl.LapControls; i++)
                                {
                                    lapControlPenalties.Add(
                                        bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                            split,
                                            split.CourseControl,
                                            split.CourseControl.ComplexScoringConfig.BiathlonFinishControl.BonusPenaltyTimeOrPoints
                                        )
                                    );
                                }
                            }

                        }
                    }
                }

                /// <summary>
                /// Appends to the base columns a biathlon elapsed-time column, which is null if no
                /// time was fixed, followed by result-detail columns that total the lap-control and
                /// miss penalties separately.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumnList = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));
                    exportColumnList.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entryEvent, timeTaken, "Biathlon Time", null));
                    exportColumnList.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, lapControlPenalties.ToArray()), "Biathlon Lap Controls", false));
                    exportColumnList.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, missPenalties.ToArray()), "Biathlon Misses", false));
                    return exportColumnList.ToArray();
                }

            }

            /// <summary>
            /// Times a baton relay course as a sum of legs. Legs are found from leg start and
            /// finish control settings and numbered 0, 1, 2… in course order. Each later control is
            /// tied to the leg most recently introduced. Punches produce per-leg split times,
            /// out-of-order detection and leg times, and the course total is the sum of all leg
            /// times.
            /// </summary>
            private class BatonRelayResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Tracks which course controls have been punched, so that repeat visits are
                /// invalidated.
                /// </summary>
                private VisitedBeforeComponent visitedBeforeComponent;

                /// <summary>
                /// Keyed by the internal leg index, not by the configured leg number string; the
                /// first accepted start per leg is kept.
                /// </summary>
                private Dictionary<Int32, TimeSpan> legStartTimes;                      //leg start times
                /// <summary>
                /// First finish time per leg index. A leg's index minus one is used to find the
                /// previous leg's finish.
                /// </summary>
                private Dictionary<Int32, TimeSpan> legFinishTimes;                     //leg finish times
                /// <summary>
                /// Finish time minus the chosen leg reference time; a leg with no entry makes the
                /// course total null.
                /// </summary>
                private Dictionary<Int32, TimeSpan> legTimes;                           //leg times
                /// <summary>
                /// Maps the configured leg number to its index, assigned as legNumberLookup.Count
                /// when the leg is first met, so indices follow course order.
                /// </summary>
                private Dictionary<String, Int32> legNumberLookup;                      //lookup for leg numbers => leg ids
                /// <summary>
                /// Time of the latest punch seen in each leg, used as the reference for the next
                /// split time in that leg; it can be null.
                /// </summary>
                private Dictionary<Int32, TimeSpan?> lastTimeLeg;                       //last control punch in each leg
                /// <summary>
                /// Number of the latest control punched in each leg; a larger value than the
                /// current control means the order was broken.
                /// </summary>
                private Dictionary<Int32, Int32?> lastControlLeg;                       //control number of last control in each leg
                /// <summary>
                /// Starts with the course-wide AutomaticStartNextLeg setting and can be overridden
                /// per leg by its start control.
                /// </summary>
                private Dictionary<Int32, Boolean> legAutoStartAllowed;                 //does this leg allow autostart
                /// <summary>
                /// Controls that come before the first leg start or finish control get no entry and
                /// are skipped by the per-leg logic in ProcessPunch.
                /// </summary>
                private Dictionary<Int32, Int32> controlNumberToLegLookup;              //lookup for control numbers to leg ids
                /// <summary>
                /// Keys are added in course order; a value stays null until a split can be
                /// measured.
                /// </summary>
                private Dictionary<CourseControl, TimeSpan?> splitTimes;                //split times to non-optional non-first controls inc out of control order penalties

                public BatonRelayResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                public override Boolean ProcessorApplies {
                    get
                    {
                        // Applies to the whole course whenever baton relay settings exist, without
                        // checking individual controls.
                        return (Result.CourseVariant.Course.ComplexScoringConfig.BatonRelaySettings != null);
                    }

                }

                /// <summary>
                /// Walks the controls once in course order to build the leg lookups before any
                /// punch is processed, so ProcessPunch and IsInvalid can index them directly.
                /// </summary>
                public override void InitaliseStorage()
                {
                    visitedBeforeComponent = new VisitedBeforeComponent();
                    legStartTimes = new Dictionary<int, TimeSpan>();
                    legFinishTimes = new Dictionary<Int32, TimeSpan>();
                    legTimes = new Dictionary<int, TimeSpan>();
                    legNumberLookup = new Dictionary<String, Int32>();
                    lastTimeLeg = new Dictionary<int, TimeSpan?>();
                    lastControlLeg = new Dictionary<Int32, Int32?>();
                    legAutoStartAllowed = new Dictionary<Int32, Boolean>();
                    controlNumberToLegLookup = new Dictionary<Int32, Int32>();
                    splitTimes = new Dictionary<CourseControl, TimeSpan?>();

                    foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                    {
                        // When a control is both a leg start and a leg finish, the finish's leg
                        // number below replaces the start's.
                        String legNumber = null;

                        //add legs into lookups
                        if (courseControl.ComplexScoringConfig.BatonRelayLegStartControl != null)
                        {
                            legNumber = courseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber;
                        }

                        if (courseControl.ComplexScoringConfig.BatonRelayLegFinishControl != null)
                        {
                            legNumber = courseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber;
                        }

                        // Only the first appearance of a leg number creates its index. For
                        // example, start "A", finish "A", start "B" gives A = 0 and B = 1.
                        if (!String.IsNullOrEmpty(legNumber) && !legNumberLookup.ContainsKey(legNumber))
                        {
                            Int32 legNo = legNumberLookup.Count;

                            legNumberLookup.Add(legNumber, legNo);
                            lastTimeLeg.Add(legNo, null);
                            lastControlLeg.Add(legNo, null);
                            legAutoStartAllowed.Add(legNo, Result.CourseVariant.Course.ComplexScoringConfig.BatonRelaySettings.AutomaticStartNextLeg);
                        }

                        //allow per-leg override of leg start rule
                        if (courseControl.ComplexScoringConfig.BatonRelayLegStartControl != null && courseControl.ComplexScoringConfig.BatonRelayLegStartControl.AutomaticStartOverride != null)
                        {
                            // Runs after the leg has been registered above, so the override takes
                            // its place over the course-wide default.
                            legAutoStartAllowed[legNumberLookup[courseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber]] = courseControl.ComplexScoringConfig.BatonRelayLegStartControl.AutomaticStartOverride.Value;
                        }
                        
                        //map control number to the last leg used
                        if (legNumberLookup.Count > 0)
                        {
                            // Example: with legs A = 0 and B = 1, the controls after A's start map
                            // to 0 until B's start control, which itself maps to 1.
                            controlNumberToLegLookup.Add(courseControl.Number, legNumberLookup.Count - 1);
                        }

                        //add control to the split controls that we're monitoring for control order validation
                        if (IsSplitTimeControl(courseControl))
                        {
                            splitTimes.Add(courseControl, null);
                        }
                    }
                }

                /// <summary>
                /// Split times are only tracked for controls that are not flagged Optional and
                /// whose number is above zero.
                /// </summary>
                private Boolean IsSplitTimeControl(CourseControl courseControl)
                {
                    return ((courseControl.ControlType & ControlType.Optional) == 0 && courseControl.Number > 0);
                }

                /// <summary>
                /// Either condition makes the split invalid, and both notes can be added to the
                /// same split.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    Boolean rval = false;
                    if (visitedBeforeComponent.VisitedBefore(split.CourseControl))
                    {
                        split.AddNote("Visited before");
                        rval = true;
                    }

                    // A leg start that would auto-start from the previous leg's finish is rejected
                    // once that finish exists. For leg 0 the key -1 is never present, so its start
                    // is never rejected here.
                    if (split.CourseControl.ComplexScoringConfig.BatonRelayLegStartControl != null &&
                        legAutoStartAllowed[legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber]] &&
                        legFinishTimes.ContainsKey(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber]-1))
                    {
                        split.AddNote("Prior leg finished!");
                        rval = true;
                    }
                    return rval;
                }

                /// <summary>
                /// Runs three stages on each valid punch: record the visit, work out per-leg order
                /// and split time, then handle leg start or finish bookkeeping.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {

                    if (!split.Invalid)
                    {
                        visitedBeforeComponent.AddControlVisit(split.CourseControl);

                        TimeSpan? t = split.PunchTime();
                        // The start control may have no punch time, so zero is used as its time.
                        if (!t.HasValue && split.CourseControl.Number == CourseControl.StartControlNumber)
                        {
                            t = TimeSpan.Zero;
                        }

                        //handle control order error detection and split times - per leg
                        if (controlNumberToLegLookup.ContainsKey(split.CourseControl.Number))
                        {
                            Int32 legNo = controlNumberToLegLookup[split.CourseControl.Number];

                            Int32? lastControlOfLeg = lastControlLeg[legNo];

                            // Example: after control 45 in a leg, a punch at control 38 is
                            // disqualified as wrong order when the course asks for sequence
                            // validation; without that setting it is simply timed.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.BatonRelaySettings.ValidateSequenceOtherControls && lastControlOfLeg.HasValue && lastControlOfLeg.Value > split.CourseControl.Number)
                            {
                                split.AddNote("Already visited later control!");
                                new ResultDetail(split).Disqualify(DisqReason.OtherReason(true, "Wrong order"));
                            }
                            else
                            {
                                if (IsSplitTimeControl(split.CourseControl) && t.HasValue)
                                {
                                    TimeSpan? previousControlTime = null;

                                    // Within a leg the split is measured from the previous punch
                                    // in that leg. The first control of a leg is measured from the
                                    // previous leg's finish if that finish exists.
                                    if (lastControlLeg[legNo].HasValue)
                                    {
                                        previousControlTime = lastTimeLeg[legNo];
                                    }
                                    else if (legFinishTimes.ContainsKey(legNo - 1))
                                    {
                                        previousControlTime = legFinishTimes[legNo - 1];
                                    }

                                    // Example: previous leg finished at 20:00 and this first
                                    // control was punched at 23:15, giving a split of 3:15. With
                                    // no reference time the split stays null.
                                    if (previousControlTime.HasValue)
                                    {
                                        splitTimes[split.CourseControl] = t.Value - previousControlTime.Value;
                                    }
                                }
                            }

                            // Updated even for out-of-order or untimed punches, so the next split
                            // in the leg is measured from this punch.
                            lastTimeLeg[legNo] = t;
                            lastControlLeg[legNo] = split.CourseControl.Number;
                        }

                        //collect per leg information
                        if (split.CourseControl.ComplexScoringConfig.BatonRelayLegStartControl != null)
                        {
                            // A leg start without any time disqualifies the result.
                            if (!t.HasValue)
                            {
                                split.AddNote("Null time!");
                                new ResultDetail(split).Disqualify(DisqReason.OtherReason(false, "Time error"));

                            }
                            else if (legStartTimes.ContainsKey(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber]))
                            {
                                // A repeated start only adds a note; the first recorded start time
                                // is kept.
                                split.AddNote("Already started");
                            }
                            else
                            {
                                legStartTimes.Add(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber], t.Value);
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl != null)
                        {
                            if (!t.HasValue)
                            {
                                split.AddNote("Null time!");
                                new ResultDetail(split).Disqualify(DisqReason.OtherReason(false, "Time error"));
                                // Returning ends processing of this punch; this is the last block,
                                // so only the leg bookkeeping is skipped.
                                return;
                            }
                            
                            if (legFinishTimes.ContainsKey(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]))
                            {
                                split.AddNote("Already finished");
                                // A second finish of the same leg keeps the first finish time and
                                // leg time unchanged.
                                return;
                            }

                            legFinishTimes.Add(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber], t.Value);

                            TimeSpan? previousControlTime = null;
                            
                            // With automatic start allowed, the previous leg's finish is the
                            // default reference for this leg.
                            if (legAutoStartAllowed[legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]] &&
                                legFinishTimes.ContainsKey(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber] - 1))
                            {
                                previousControlTime = legFinishTimes[legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber] - 1];
                            }
                            if (legStartTimes.ContainsKey(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]))
                            {
                                // The leg's own start is used when automatic start is off, when
                                // the previous leg has no finish, or when the own start is
                                // earlier. With automatic start the earlier of the two times
                                // therefore wins.
                                if (!legAutoStartAllowed[legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]] ||
                                    !previousControlTime.HasValue ||
                                    legStartTimes[legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]] < previousControlTime.Value
                                    )
                                {
                                    previousControlTime = legStartTimes[legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]];
                                }
                            }

                            if (previousControlTime.HasValue)
                            {
                                // Example: previous leg finished at 20:00, this leg started at
                                // 20:10 and finished at 35:00. The reference stays 20:00, giving a
                                // leg time of 15:00.
                                TimeSpan lastLegTime = t.Value - previousControlTime.Value;
                                legTimes.Add(legNumberLookup[split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber], lastLegTime);
                                split.AddNote("Leg " + split.CourseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber + ": " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, lastLegTime));                                
                            }
                        }

                    }
                }

                /// <summary>
                /// Sums every registered leg's time. If any leg has no time the total is null, and
                /// a course with no legs totals zero.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    Boolean missingLeg = false;
                    TimeSpan totalLegTime = TimeSpan.Zero;

                    foreach (Int32 legId in legNumberLookup.Values)    //sum all leg times
                    {
                        if (!legTimes.ContainsKey(legId))
                        {
                            missingLeg = true;
                        }
                        else
                        {
                            totalLegTime += legTimes[legId];
                        }
                    }

                    if (missingLeg)
                    {
                        return new ModifyTime(null);
                    }
                    else
                    {
                        return new ModifyTime(totalLegTime);
                    }
                }

                /// <summary>
                /// Adds a leg time and a running cumulative time per leg in the lookup's
                /// enumeration order, then the same pair for each tracked split control.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumnList = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    TimeSpan? totalLegTime = TimeSpan.Zero;

                    foreach (String legNumber in legNumberLookup.Keys)
                    {
                        Int32 legNo = legNumberLookup[legNumber];
                        TimeSpan? legTime = null;

                        //leg time, handling dnf if no leg time
                        if (legTimes.ContainsKey(legNo))
                        {
                            legTime = legTimes[legNo];
                        }

                        //append cumulative leg time, handling dns if not cumulative available i.e. subsequent leg time not available
                        if (totalLegTime.HasValue && legTime.HasValue)
                        {
                            totalLegTime = totalLegTime + legTime;
                        }
                        else
                        {
                            totalLegTime = null;
                        }

                        exportColumnList.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, legTime, "Leg " + legNumber, "Leg"));
                        exportColumnList.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, totalLegTime, "Leg " + legNumber + " Cum", "Total"));
                    }

                    // Resets the running total so that split cumulatives start again from zero,
                    // independent of the leg cumulatives.
                    totalLegTime = TimeSpan.Zero;
                    foreach (CourseControl courseControl in splitTimes.Keys)
                    {
                        TimeSpan? splitTime = splitTimes[courseControl];

                        //append cumulative split time, handling dns if not cumulative available i.e. subsequent split time not available
                        if (totalLegTime.HasValue && splitTime.HasValue)
                        {
                            totalLegTime = totalLegTime + splitTime;
                        }
                        else
                        {
                            totalLegTime = null;
                        }

                        exportColumnList.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, splitTime, Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(courseControl), "Leg"));
                        exportColumnList.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, totalLegTime, Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(courseControl) + " Cum", "Total"));
                    }

                    return exportColumnList.ToArray();
                }

            }

            private partial class RunningOutOfTimeResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Awards the bonus or penalty configured on a points level when that level is
                /// reached.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                /// <summary>
                /// This is set back to zero in InitaliseStorage on each run.
                /// </summary>
                private TimeSpan timeGainedTotal;
                /// <summary>
                /// Each control that earned credit is listed once, even if punched again in time.
                /// </summary>
                private List<CourseControl> controlsGained;

                /// <summary>
                /// Index of the next points level still to be reached; it only moves forward, by at
                /// most one level per punch.
                /// </summary>
                private Int32 currentLevelPtr;
                /// <summary>
                /// One slot per configured points level, holding the bonus detail awarded when that
                /// level was reached. It is only allocated when levels are configured.
                /// </summary>
                private ResultDetailBase[] levelBonusesGained;

                public RunningOutOfTimeResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                public override Boolean ProcessorApplies {
                    get
                    {
                        return (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings != null);
                    }

                }

                /// <summary>
                /// Gives a fresh allowance of zero and restarts level tracking for each run.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    controlsGained = new List<CourseControl>();
                    timeGainedTotal = TimeSpan.Zero;
                    currentLevelPtr = 0;

                    if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null)
                    {
                        levelBonusesGained = new ResultDetailBase[Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level.Length];
                    }
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Treats timeGainedTotal as an allowance. The start punch grants the opening time,
                /// and each timed control punched within the allowance adds its own extension and
                /// may reach a points level. A punch after the allowance is used up only earns a
                /// note and loses that control's points.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Each start control punch adds opening time to the allowance.
                        if (split.CourseControl.ComplexScoringConfig.StartControl != null)
                        {
                            TimeSpan? timeToAdd = null;
                            if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.DefaultOpeningTime != null)
                            {
                                timeToAdd = Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.DefaultOpeningTime;
                            }
                            // A manual value of seconds, when present, replaces the default
                            // opening time. A missing value or one of another type leaves the
                            // default.
                            if (!String.IsNullOrEmpty(Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.ManualValueFieldForOpeningTime))
                            {
                                ManualValueSeconds manualValueSeconds = Result.Entry.GetManualValue(Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.ManualValueFieldForOpeningTime) as ManualValueSeconds;

                                if (manualValueSeconds != null)
                                {
                                    timeToAdd = manualValueSeconds.ValueAsTimeSpan;
                                }
                            }

                            // With no default and no manual value the allowance stays as it is; at
                            // zero, later timed controls are out of time unless their punch time
                            // is zero.
                            if (timeToAdd != null)
                            {
                                timeGainedTotal = timeGainedTotal + timeToAdd.Value;
                                split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeGainedTotal));
                            }

                        }

                        if (split.CourseControl.ComplexScoringConfig.RunningOutOfTimeControl != null)
                        {
                            // The control counts only if it was punched with a time no later than
                            // the current allowance; an untimed punch falls to the out-of-time
                            // branch.
                            if (split.PunchTime().HasValue && timeGainedTotal >= split.PunchTime().Value)
                            {
                                if (!controlsGained.Contains(split.CourseControl))
                                {
                                    controlsGained.Add(split.CourseControl);
                                }
                                if (split.CourseControl.ComplexScoringConfig.RunningOutOfTimeControl.Time != null)
                                {
                                    timeGainedTotal = timeGainedTotal + split.CourseControl.ComplexScoringConfig.RunningOutOfTimeControl.Time.Value;
                                    split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeGainedTotal));
                                }

                                //prevent index out of bounds
                                if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null &&
                                    currentLevelPtr < Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level.Length)
                                {
                                    //have we achieved the next points level?
                                    if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[currentLevelPtr].AccumPoints <= (split.ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.PointsSetNumber) ?? 0))
                                    {
                                        // Extending the allowance here lets later controls be
                                        // reached within the larger time.
                                        timeGainedTotal += Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[currentLevelPtr].TimeExtend;
                                        split.AddNote(Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[currentLevelPtr].Name + " Points Reached");
                                        split.AddNote("Time Extended " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeGainedTotal));
                                        if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[currentLevelPtr].BonusPenaltyTimeOrPoints != null)
                                        {
                                            // The control is passed as null to the component, so
                                            // the bonus is tied to the level rather than to a
                                            // particular control.
                                            levelBonusesGained[currentLevelPtr] = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                                split,
                                                null,
                                                Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[currentLevelPtr].BonusPenaltyTimeOrPoints
                                            );
                                        }
                                        currentLevelPtr++;
                                    }
                                }

                            }
                            else
                            {
                                split.AddNote("Out of time");

                                //reduce points if specified level
                                if (Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null)
                                {
                                    // Takes the points awarded on this split alone for the
                                    // configured set and subtracts them again, so a late control
                                    // earns nothing. Nothing changes when the amount is null or
                                    // zero, or when no points levels are configured.
                                    decimal? dropPoints = split.ResultDetail.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.PointsSetNumber);
                                    if (dropPoints.HasValue && dropPoints.Value != 0)
                                    {
                                        new ResultDetail(split).SubtractPoints(
                                            Result.CourseVariant.Course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.PointsSetNumber,
                                            dropPoints.Value
                                        );
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

    }
}
