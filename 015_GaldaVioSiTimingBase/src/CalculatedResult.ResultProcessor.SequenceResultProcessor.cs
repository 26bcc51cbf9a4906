/*
 * Scores a competitor's punches against configured control sequences. Each punch at a sequence
 * control is added to a running attempt list, kept either once for the whole entry or once per
 * punching competitor. The list is then matched against the sequences of its set. A match, if
 * allowed, adds time, points, bonuses, time bands and skill results, and records the sequence name
 * as complete. ProcessPunch is called for each split in turn and keeps the shared state, all keyed
 * by sequence set number: current attempts, completed and active names, start-control times and
 * contiguous-completion counts. IsInvalid reads that state, and AfterAllPunches runs once at the
 * end to add adjustment splits for compulsory sequences left incomplete and for range bonuses.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class SequenceResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Marks the split invalid when any sequence listed in this control's
                /// SequenceCompleteRequiredControl is not yet complete in its set. The loop does
                /// not stop at the first miss, so every missing sequence gets its own note.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    var invalid = false;

                    if (split.CourseControl.ComplexScoringConfig.SequenceCompleteRequiredControl != null)
                    {
                        foreach (var sequenceCompleteRequiredControl in split.CourseControl.ComplexScoringConfig.SequenceCompleteRequiredControl)
                        {
                            if (!sequencesComplete[sequenceCompleteRequiredControl.SequenceSetNumber].Contains(sequenceCompleteRequiredControl.SequenceName))
                            {
                                split.AddNote("Not completed " + sequenceCompleteRequiredControl.SequenceName);
                                invalid = true;
                            }
                        }
                    }

                    return invalid;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    // An invalid split changes nothing: no multiplier, skills, pre-point, sequence
                    // or start-control state is touched.
                    if (split.Invalid)
                    {
                        return;
                    }

                    // Runs before the sequence logic, so a sequence completed at this same punch
                    // reads the multiplier after this punch's update when CompleteSequence calls
                    // GetMultiplier.
                    multiplierControlComponent.ProcessPunch(split, split.PunchTime());

                    if (split.CourseControl.ComplexScoringConfig.SequenceBonusLevelControl != null
                        && split.CourseControl.ComplexScoringConfig.SequenceBonusLevelControl.SkillsControl != null
                        )
                    {
                        skillsResultComponent.ProcessSkillsControl(split, split.CourseControl.ComplexScoringConfig.SequenceBonusLevelControl.SkillsControl);
                    }

                    if (split.CourseControl.ComplexScoringConfig.PrePointRegister != null)
                    {
                        foreach (var prePointRegister in split.CourseControl.ComplexScoringConfig.PrePointRegister)
                        {
                            // Each pre-point is registered for all competitors on the split, with
                            // the window running from the split's earliest to its latest punch
                            // time.
                            prePointResultComponent.RegsiterPrePoint(prePointRegister, split.PunchCompetitors, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max));
                        }
                    }

                    // Activates a compulsory sequence the first time any of its activation
                    // controls is punched. The Contains check keeps the name from being added
                    // twice. AfterAllPunches later demands completion of every active compulsory
                    // sequence.
                    if (split.CourseControl.ComplexScoringConfig.CompulsorySequenceActive != null
                        && !sequencesActive[split.CourseControl.ComplexScoringConfig.CompulsorySequenceActive.SequenceSetNumber].Contains(split.CourseControl.ComplexScoringConfig.CompulsorySequenceActive.SequenceName)
                        )
                    {
                        sequencesActive[split.CourseControl.ComplexScoringConfig.CompulsorySequenceActive.SequenceSetNumber].Add(split.CourseControl.ComplexScoringConfig.CompulsorySequenceActive.SequenceName);
                    }

                    if (split.CourseControl.ComplexScoringConfig.SequenceControl != null)
                    {
                        // When no settings exist for the set number, all sequence handling for
                        // this punch is skipped, including ResetBefore and ResetAfter.
                        var sequenceSettings = GetSequenceSettings(split.CourseControl.ComplexScoringConfig.SequenceControl.SequenceSetNumber);
                        if (sequenceSettings != null)
                        {
                            // Clears the attempt before this punch is added, so this control
                            // always starts a fresh attempt. Because justCompletedSequence is
                            // false, an AutoReset set that discards a non-empty partial attempt
                            // here also breaks the contiguous run.
                            if (split.CourseControl.ComplexScoringConfig.SequenceControl.ResetBefore)
                            {
                                Reset(split, sequenceSettings, false);
                            }

                            if (split.CourseControl.ComplexScoringConfig.SequenceControl.NameInSequences != null)
                            {
                                // Shared mode keeps one attempt list for the entry. Per-competitor
                                // mode, handled in the else branch, keeps one list for each
                                // competitor on the split.
                                if (!PerComp(sequenceSettings))
                                {
                                    // A rejected revisit is not added to the attempt and is not
                                    // tested for completion; the attempt stays as it was.
                                    if (ValidPunch(split, sequenceSettings, split.CourseControl, currentSequenceEntry[sequenceSettings.SequenceSetNumber].ToArray()))
                                    {
                                        // The first punch of an attempt fixes the start time that
                                        // CompleteSequence uses to record the time taken per
                                        // sequence name.
                                        if (currentSequenceEntry[sequenceSettings.SequenceSetNumber].Count == 0)
                                        {
                                            sequenceStartTimePerEntry[sequenceSettings.SequenceSetNumber] = split.PunchTime();
                                        }
                                        currentSequenceEntry[sequenceSettings.SequenceSetNumber].Add(new SequencePunch(split.CourseControl, split.PunchTime()));
                                        // Only succeeds when the attempt holds exactly as many
                                        // punches as a sequence has entries, so it is tested again
                                        // after every added punch.
                                        var sequence = FindCompletedSequence(sequenceSettings, currentSequenceEntry[sequenceSettings.SequenceSetNumber].ToArray());
                                        if (sequence != null)
                                        {
                                            // If CanComplete refuses (already complete, secondary
                                            // prerequisite missing, pre-point invalid), no credit
                                            // is given, but AutoReset below still clears the
                                            // attempt.
                                            if (CanComplete(split, sequenceSettings, sequence))
                                            {
                                                CompleteSequence(split, sequenceSettings, sequence, currentSequenceEntry[sequenceSettings.SequenceSetNumber].ToArray());
                                            }
                                            if (sequenceSettings.AutoReset)
                                            {
                                                Reset(split, sequenceSettings, true);
                                            }
                                        }
                                        else if (split.CourseControl.ComplexScoringConfig.SequenceControl.AlwaysLastInSequence
                                            && currentSequenceEntry[sequenceSettings.SequenceSetNumber].Count > 1
                                            )
                                        {
                                            if (!string.IsNullOrEmpty(sequenceSettings.InvalidNote))
                                            {
                                                split.AddNote(sequenceSettings.InvalidNote);
                                            }
                                            else
                                            {
                                                split.AddNote("Invalid sequence");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Stops one sequence name from being credited twice within
                                    // this split when several competitors punch together. Checking
                                    // it before CanComplete also avoids a second "Already
                                    // complete" note and repeated pre-point processing for the
                                    // same split.
                                    var completedSequences = new List<string>();
                                    foreach (var competitor in split.PunchCompetitors)
                                    {
                                        if (ValidPunch(split, sequenceSettings, split.CourseControl, currentSequencePerComp[sequenceSettings.SequenceSetNumber][competitor].ToArray()))
                                        {
                                            currentSequencePerComp[sequenceSettings.SequenceSetNumber][competitor].Add(new SequencePunch(split.CourseControl, split.PunchTime()));
                                            var sequence = FindCompletedSequence(sequenceSettings, currentSequencePerComp[sequenceSettings.SequenceSetNumber][competitor].ToArray());
                                            if (sequence != null)
                                            {
                                                if (!completedSequences.Contains(sequence.SequenceName)
                                                    && CanComplete(split, sequenceSettings, sequence)
                                                    )
                                                {
                                                    var doComplete = true;

                                                    // Even distribution example: with 5 sequences and 2
                                                    // competitors, MinPerCompetitor is 2 and there is 1
                                                    // excess. A competitor who already has 2 may take
                                                    // another only while the excess is unclaimed. Once
                                                    // someone reaches 3, ExcessRemaining is 0 and anyone
                                                    // at 2 or more is refused with a note.
                                                    if (sequenceSettings.Type == SequenceType.PerCardEvenDistribution && numSequencesCompletePerComp[sequenceSettings.SequenceSetNumber][competitor] >= MinPerCompetitor(sequenceSettings) && ExcessRemaining(sequenceSettings) == 0)
                                                    {
                                                        doComplete = false;
                                                        var note = "Already completed sequence";
                                                        // The note reads "sequences" when each competitor's
                                                        // minimum is more than one.
                                                        if (MinPerCompetitor(sequenceSettings) > 1)
                                                        {
                                                            note += "s";
                                                        }
                                                        split.AddNote(note);
                                                    }

                                                    if (doComplete)
                                                    {
                                                        CompleteSequence(split, sequenceSettings, sequence, currentSequencePerComp[sequenceSettings.SequenceSetNumber][competitor].ToArray());
                                                        numSequencesCompletePerComp[sequenceSettings.SequenceSetNumber][competitor]++;
                                                        completedSequences.Add(sequence.SequenceName);
                                                    }
                                                }
                                                // Reset clears the lists of every competitor on this
                                                // split, not only the one who completed. Competitors
                                                // later in this loop therefore start from an empty
                                                // list holding just this punch.
                                                if (sequenceSettings.AutoReset)
                                                {
                                                    Reset(split, sequenceSettings, true);
                                                }
                                            }
                                            else if (split.CourseControl.ComplexScoringConfig.SequenceControl.AlwaysLastInSequence
                                                && currentSequencePerComp[sequenceSettings.SequenceSetNumber][competitor].Count > 1
                                                )
                                            {
                                                if (!string.IsNullOrEmpty(sequenceSettings.InvalidNote))
                                                {
                                                    split.AddNote(sequenceSettings.InvalidNote);
                                                }
                                                else
                                                {
                                                    split.AddNote("Invalid sequence");
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Clears the attempt after this punch has been handled, whether it
                            // completed a sequence, was rejected or was simply added.
                            if (split.CourseControl.ComplexScoringConfig.SequenceControl.ResetAfter)
                            {
                                Reset(split, sequenceSettings, false);
                            }
                        }
                    }

                    // The start time for a set is taken from the first visit only. A repeat visit
                    // adds a note and leaves the stored time unchanged.
                    if (split.CourseControl.ComplexScoringConfig.SequencesStartControl != null)
                    {
                        if (sequencesStartControlTimes[split.CourseControl.ComplexScoringConfig.SequencesStartControl.SequenceSetNumber].HasValue)
                        {
                            split.AddNote("Already visited");
                            return;
                        }

                        sequencesStartControlTimes[split.CourseControl.ComplexScoringConfig.SequencesStartControl.SequenceSetNumber] = split.PunchTime();
                    }
                }

                /// <summary>
                /// Called once after every punch has been processed, when sequencesActive and
                /// sequencesComplete hold their final contents. The base processing runs first.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    foreach (var sequenceSettings in Result.CourseVariant.Course.ComplexScoringConfig.SequenceSettings)
                    {
                        foreach (var sequence in sequenceSettings.Sequence)
                        {
                            SplitWorking.AdjustmentDelegate adjustment = null;

                            if (sequence.CompulsorySequence != null)
                            {
                                // An AlwaysActive compulsory sequence must be completed even if
                                // none of its activation controls was ever punched.
                                if (sequence.CompulsorySequence.AlwaysActive || sequencesActive[sequenceSettings.SequenceSetNumber].Contains(sequence.SequenceName))
                                {
                                    if (!sequencesComplete[sequenceSettings.SequenceSetNumber].Contains(sequence.SequenceName))
                                    {
                                        // The lambda passed as the adjustment notes the failure,
                                        // applies the optional bonus or penalty, and records it
                                        // per sequence. The recorded value stays null when no time
                                        // or points are configured.
                                        createSplitForAdjustment(Result, "Sequence " + sequence.SequenceName, false, adjustment = (split) =>
                                        {
                                            split.AddNote("Not complete");
                                            ResultDetailTotal bonusPenalty = null;
                                            if (sequence.CompulsorySequence.BonusPenaltyTimeOrPoints != null)
                                            {
                                                bonusPenalty = bonusPenaltyComponent.ProcessPunch(split, null, sequence.CompulsorySequence.BonusPenaltyTimeOrPoints);
                                            }
                                            sequencesNotCompletedPenalties.Add(sequence, bonusPenalty);
                                        }
                                        );
                                    }
                                }
                            }
                        }

                        // Range bonuses count either the longest unbroken run of completions or
                        // the total number completed. Example: complete A and B, have a partial
                        // attempt discarded by AutoReset, then complete C. That gives a contiguous
                        // count of 2 and a total of 3.
                        if (sequenceSettings.SequenceBonusPenaltyRanges != null)
                        {
                            int numSequencesThisForRange;
                            if (sequenceSettings.SequenceBonusPenaltyRanges.IsContiguous)
                            {
                                numSequencesThisForRange = maxContiguousCorrectSequences[sequenceSettings.SequenceSetNumber];
                            }
                            else
                            {
                                numSequencesThisForRange = sequencesComplete[sequenceSettings.SequenceSetNumber].Count;
                            }

                            // Stored per set number, one entry for each set that has ranges
                            // configured.
                            sequencesBonusPenaltyRangesBonuses.Add(
                                sequenceSettings.SequenceSetNumber,
                                bonusPenaltyRangeResultComponent.AddRangeSplits(Result, createSplitForAdjustment, sequenceSettings.SequenceBonusPenaltyRanges.BonusPenaltyRange, numSequencesThisForRange, sequenceSettings.SequenceBonusPenaltyRanges.Label)
                            );
                        }
                    }
                }

                /// <summary>
                /// When revisits are not allowed, the punch is rejected if the same CourseControl
                /// already appears in the attempt, and a note is added. With revisits allowed, or
                /// an empty attempt, it is always accepted.
                /// </summary>
                private bool ValidPunch(SplitWorking split, SequenceSettings settings, CourseControl punchAt, SequencePunch[] sequenceSoFar)
                {
                    if (!settings.AllowSameControlRevisit)
                    {
                        foreach (var alreadyVisitedControl in sequenceSoFar)
                        {
                            if (alreadyVisitedControl.Control == punchAt)
                            {
                                split.AddNote("Visited before");
                                return false;
                            }
                        }
                    }
                    return true;
                }

                /// <summary>
                /// Returns the first configured sequence that matches, so the order of
                /// settings.Sequence decides which one wins. Ordered entries must each be found
                /// after the position of the previous ordered entry. Free-order entries are
                /// searched from the start and do not move that anchor. Matched positions are not
                /// consumed. Example: order [X, Y(free), Z] with punches [Y, X, Z]: X is found at
                /// 1, Y at 0, and Z is searched from 2 and found there, so it matches.
                /// </summary>
                private Sequence FindCompletedSequence(SequenceSettings settings, SequencePunch[] sequenceSoFar)
                {
                    foreach (var sequence in settings.Sequence)
                    {
                        if (sequence.SequenceOrder.Length == sequenceSoFar.Length)
                        {
                            var isComplete = true;

                            var prevStart = -1;
                            foreach (var sequenceOrder in sequence.SequenceOrder)
                            {
                                var start = 0;

                                if (!sequenceOrder.FreeOrder)
                                {
                                    start = prevStart + 1;
                                }

                                int? found = null;
                                for (var i = start; i < sequenceSoFar.Length; i++)
                                {
                                    // Every punch in an attempt has a SequenceControl with a
                                    // NameInSequences, because ProcessPunch only adds punches
                                    // under both of those conditions.
                                    if (sequenceSoFar[i].Control.ComplexScoringConfig.SequenceControl.NameInSequences == sequenceOrder.NameInSequences)
                                    {
                                        found = i;
                                        break;
                                    }
                                }

                                if (found == null)
                                {
                                    isComplete = false;
                                    break;
                                }

                                if (!sequenceOrder.FreeOrder)
                                {
                                    prevStart = found.Value;
                                }
                            }

                            if (isComplete)
                            {
                                return sequence;
                            }
                        }
                    }

                    return null;
                }

                /// <summary>
                /// Gathers detail results from each configured component, then marks the sequence
                /// complete, updates the contiguous counters and, in shared mode, records the time
                /// taken. The completed name is added only after the details, which the Count + 1
                /// checks below depend on.
                /// </summary>
                private void CompleteSequence(SplitWorking split, SequenceSettings settings, Sequence sequence, SequencePunch[] punches)
                {
                    split.AddNote(sequence.SequenceName + " complete");

                    var details = new List<ResultDetailBase>();

                    if (sequence.TimeControl != null)
                    {
                        details.Add(timeControlComponent.ProcessPunch(split, null, sequence.TimeControl));
                    }

                    if (sequence.PointsControl != null)
                    {
                        details.Add(pointsControlComponent.ProcessPunch(split, sequence.PointsControl, null, false));
                    }

                    // Count + 1 includes this completion, since its name is not yet in
                    // sequencesComplete. Example: with MinNumberSequences 3, the third completion
                    // sees Count 2, and 2 + 1 >= 3 qualifies.
                    if (sequence.SequenceBonusWithMultipliedPoints != null
                        && sequencesComplete[settings.SequenceSetNumber].Count + 1 >= sequence.SequenceBonusWithMultipliedPoints.MinNumberSequences
                        )
                    {
                        if (sequence.SequenceBonusWithMultipliedPoints.BonusPenaltyTimeOrPoints != null)
                        {
                            foreach (var bonusPenaltyTimeOrPoints in sequence.SequenceBonusWithMultipliedPoints.BonusPenaltyTimeOrPoints)
                            {
                                details.Add(bonusPenaltyComponent.ProcessPunch(split, null, bonusPenaltyTimeOrPoints));
                            }
                        }

                        if (sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints != null)
                        {
                            // Points are scaled by the multiplier's current value. The optional
                            // reset afterwards means later uses start again from
                            // ResetMultiplierTo.
                            details.Add(pointsControlComponent.ProcessPunch(split, sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.PointsControl, multiplierControlComponent.GetMultiplier(sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.MultiplierNumber), false));

                            if (sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.ResetMultiplierTo != null)
                            {
                                multiplierControlComponent.SetMultiplier(sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.MultiplierNumber, sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.ResetMultiplierTo.Value, false);
                            }
                        }
                    }

                    if (sequence.SequenceBands != null)
                    {
                        // The band is looked up with a time picked by BandTimeType. A null time
                        // skips the band detail, and a note explains why where the code adds one.
                        TimeSpan? timeTakenForBand;
                        switch (sequence.SequenceBands.BandTimeType)
                        {
                            case SequenceBandTimeType.TimeAtStartSequence:
                                // The start and end variants use the punch time of the first or
                                // last punch in the attempt, not a duration.
                                timeTakenForBand = punches[0].PunchTime;
                                break;
                            case SequenceBandTimeType.TimeAtEndSequence:
                                timeTakenForBand = punches[punches.Length - 1].PunchTime;
                                break;
                            case SequenceBandTimeType.TimeTakenForSequence:
                                timeTakenForBand = punches[punches.Length - 1].PunchTime - punches[0].PunchTime;
                                split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTakenForBand));
                                break;
                            // Bands on the absolute gap between time taken and the entry's
                            // estimate. Example: with a 10:00 estimate, 12:30 taken gives 2:30 and
                            // 8:00 taken gives 2:00.
                            case SequenceBandTimeType.DifferenceFromEstimate:
                                var timeFromStart = punches[0].PunchTime;
                                var timeFromEnd = punches[punches.Length - 1].PunchTime;
                                if (timeFromStart == null || timeFromEnd == null)
                                {
                                    split.AddNote("Null time taken");
                                    timeTakenForBand = null;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(sequence.EstimateManualValueName))
                                    {
                                        // A missing estimate name stops the calculation with an
                                        // exception. It is reached only when both punch times are
                                        // present.
                                        throw new ApplicationException("Unspecified estimate name for sequence " + sequence.SequenceName);
                                    }

                                    // The as cast gives null both when the value is absent and
                                    // when it is not a seconds value, and either case is noted as
                                    // "No estimate".
                                    var estimate = Result.Entry.GetManualValue(sequence.EstimateManualValueName) as ManualValue.ManualValueSeconds;
                                    if (estimate == null)
                                    {
                                        split.AddNote("No estimate");
                                        timeTakenForBand = null;
                                    }
                                    else
                                    {
                                        var timeTaken = timeFromEnd.Value - timeFromStart.Value;
                                        split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTaken));
                                        timeTakenForBand = TimeFunctions.Abs(timeTaken - estimate.ValueAsTimeSpan);
                                    }
                                }
                                break;
                            case SequenceBandTimeType.SinceSequencesStartControl:
                                // Time is measured from this set's start-control visit, recorded
                                // in ProcessPunch. If the start control was never visited before
                                // this completion, there is no band.
                                var startControlTime = sequencesStartControlTimes[settings.SequenceSetNumber];
                                if (startControlTime == null)
                                {
                                    timeTakenForBand = null;
                                    split.AddNote("Not started");
                                }
                                else
                                {
                                    var finishTime = punches[punches.Length - 1].PunchTime;
                                    if (finishTime == null)
                                    {
                                        timeTakenForBand = null;
                                        split.AddNote("Null time");
                                    }
                                    else
                                    {
                                        timeTakenForBand = finishTime - startControlTime;
                                        split.AddNote(Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTakenForBand.Value));
                                    }
                                }
                                break;
                            default:
                                throw new ApplicationException("Unknown Sequence Band Time Type: " + sequence.SequenceBands.BandTimeType.ToString());
                        }
                        
                        if(timeTakenForBand!=null)
                        {
                            details.Add(timeBandControlResultComponent.ProcessPunch(split, timeTakenForBand.Value, sequence.SequenceBands.TimeBandControl));
                        }
                    }

                    if (sequence.BonusPenaltyRange != null)
                    {
                        // The range is chosen by this completion's position in the set (Count +
                        // 1), for example 1 for the first sequence completed.
                        details.Add(bonusPenaltyRangeResultComponent.AddRangeResultToCurrentSplit(split, sequence.BonusPenaltyRange, sequencesComplete[settings.SequenceSetNumber].Count + 1));
                    }

                    if (sequence.SkillsCheckResultTotalSkillLevel != null)
                    {
                        details.Add(skillsResultComponent.ProcessSkillsCheckResultTotalSkillLevel(split, null, sequence.SkillsCheckResultTotalSkillLevel));
                    }

                    // From here on CanComplete refuses this name, and IsInvalid and
                    // AfterAllPunches treat it as complete.
                    sequencesComplete[settings.SequenceSetNumber].Add(sequence.SequenceName);

                    // Holds one entry per completed sequence, since CanComplete never lets a name
                    // complete twice.
                    sequenceBonuses.Add(sequence, new ResultDetailTotal(Result, details.ToArray()));

                    // The run grows with each completion. It is reset to zero only in Reset, when
                    // an AutoReset set discards a non-empty attempt that did not just complete.
                    // The maximum keeps the longest run for the contiguous range bonus.
                    contiguousCorrectSequences[settings.SequenceSetNumber]++;
                    maxContiguousCorrectSequences[settings.SequenceSetNumber] = Math.Max(maxContiguousCorrectSequences[settings.SequenceSetNumber], contiguousCorrectSequences[settings.SequenceSetNumber]);

                    // Only in shared mode, and only the first time a name completes. The time is
                    // this punch's time minus the attempt's first punch time. Example: first punch
                    // at 10:00 and completing punch at 10:07 give 7 minutes. Nothing is stored if
                    // either time is null.
                    if (!PerComp(settings) && !sequenceTimeTakensPerEntry[settings.SequenceSetNumber].ContainsKey(sequence.SequenceName))
                    {
                        var punchTime = split.PunchTime();
                        if (punchTime != null && sequenceStartTimePerEntry[settings.SequenceSetNumber] != null)
                        {
                            sequenceTimeTakensPerEntry[settings.SequenceSetNumber].Add(sequence.SequenceName, punchTime.Value - sequenceStartTimePerEntry[settings.SequenceSetNumber].Value);
                        }
                    }
                }

                /// <summary>
                /// Checks run in a fixed order, and the first failure adds its note and returns
                /// false. The pre-point check therefore runs only when the earlier checks pass.
                /// </summary>
                private bool CanComplete(SplitWorking split, SequenceSettings settings, Sequence sequence)
                {
                    if (sequencesComplete[settings.SequenceSetNumber].Contains(sequence.SequenceName))
                    {
                        split.AddNote("Already complete");
                        return false;
                    }

                    // A secondary sequence may complete only when every control name it uses
                    // appears in some already completed primary (non-secondary) sequence of the
                    // same set. Example: secondary [A, B] needs A and B each covered by completed
                    // primaries.
                    if (sequence.SecondarySequence)
                    {
                        foreach (var seq in sequence.SequenceOrder)
                        {
                            var found = false;
                            foreach (var alreadyCompleted in settings.Sequence)
                            {
                                if (sequencesComplete[settings.SequenceSetNumber].Contains(alreadyCompleted.SequenceName) && !alreadyCompleted.SecondarySequence)
                                {
                                    foreach (var testSeq in alreadyCompleted.SequenceOrder)
                                    {
                                        if (testSeq.NameInSequences == seq.NameInSequences)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (found) break;
                                }
                            }

                            if (!found)
                            {
                                split.AddNote("Not visited " + seq.NameInSequences + " before");
                                return false;
                            }
                        }
                    }

                    if (sequence.PrePointRequired != null)
                    {
                        // The pre-point outcome is passed to ProcessPrePointRequired whether or
                        // not it is invalid, and only then does an invalid result refuse
                        // completion.
                        var invalid = prePointResultComponent.InvalidPrePointRequired(split, sequence.PrePointRequired, split.PunchCompetitors, split.PunchTime());
                        prePointResultComponent.ProcessPrePointRequired(split, invalid, sequence.PrePointRequired, split.PunchCompetitors, split.PunchTime());
                        if (invalid)
                        {
                            return false;
                        }
                    }

                    return true;
                }

                /// <summary>
                /// Integer division: 5 sequences shared by 2 competitors gives 2 each.
                /// </summary>
                private int MinPerCompetitor(SequenceSettings settings)
                {
                    return settings.Sequence.Length / Result.PunchCompetitors.Length;
                }

                /// <summary>
                /// Starts from the remainder left after even division and subtracts whatever
                /// competitors above the minimum have already taken. Example: 5 sequences, 2
                /// competitors, one competitor at 3: 1 - (3 - 2) = 0. When the remainder is 0 it
                /// returns 0 at once, so every competitor is capped at exactly the minimum.
                /// </summary>
                private int ExcessRemaining(SequenceSettings settings)
                {
                    var numToDo = settings.Sequence.Length % Result.PunchCompetitors.Length;

                    if (numToDo > 0)
                    {
                        foreach (var competitor in Result.PunchCompetitors)
                        {
                            if (numSequencesCompletePerComp[settings.SequenceSetNumber][competitor] > MinPerCompetitor(settings))
                            {
                                numToDo -= numSequencesCompletePerComp[settings.SequenceSetNumber][competitor] - MinPerCompetitor(settings);
                            }
                        }
                    }

                    return numToDo;
                }

                /// <summary>
                /// Clears the current attempt, either the shared list or the lists of the split's
                /// competitors. The contiguous run is broken only for AutoReset sets that discard a
                /// non-empty attempt which did not just complete. The reset note is added on every
                /// call, including right after a completion.
                /// </summary>
                private void Reset(SplitWorking split, SequenceSettings settings, bool justCompletedSequence)
                {
                    if (!PerComp(settings))
                    {
                        if (!justCompletedSequence && settings.AutoReset && currentSequenceEntry[settings.SequenceSetNumber].Count > 0)
                        {
                            contiguousCorrectSequences[settings.SequenceSetNumber] = 0;
                        }
                        currentSequenceEntry[settings.SequenceSetNumber].Clear();
                    }
                    else
                    {
                        foreach (var competitor in split.PunchCompetitors)
                        {
                            if (!justCompletedSequence && settings.AutoReset && currentSequencePerComp[settings.SequenceSetNumber][competitor].Count > 0)
                            {
                                contiguousCorrectSequences[settings.SequenceSetNumber] = 0;
                            }
                            currentSequencePerComp[settings.SequenceSetNumber][competitor].Clear();
                        }
                    }

                    if (!string.IsNullOrEmpty(settings.ResetNote))
                    {
                        split.AddNote(settings.ResetNote);
                    }
                }
            }
        }
    }
}
