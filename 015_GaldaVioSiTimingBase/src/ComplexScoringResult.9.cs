/*
 * Scores sequence controls for one result. For each sequence set it tracks the punches gathered so
 * far, either as one list for the whole team or as a list per card, and it awards a sequence's
 * bonuses when those punches match one of the set's configured orders. InitaliseStorage must run
 * first, because every other method indexes the per-set dictionaries it fills by
 * SequenceSetNumber. For each punch, IsInvalid checks for required completed sequences.
 * ProcessPunch then appends sequence punches, looks for a match through FindCompletedSequence and
 * CanComplete, records it through CompleteSequence and resets the gathered punches.
 * AfterAllPunches finally adds penalty lines for compulsory sequences left unfinished and the
 * range bonuses based on how many sequences were completed.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {

            private partial class SequenceResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Builds the scoring components and one empty entry per configured sequence set in
                /// each tracking dictionary, plus one entry per card in the per-card dictionaries.
                /// Later code reads these with the indexer, so a set number or card not added here
                /// makes those reads throw KeyNotFoundException. A SequenceSetNumber repeated in
                /// the settings makes Add throw here.
                /// </summary>
                public override void InitaliseStorage()
                {
                    multiplierControlComponent = new MultiplierControlComponent(Result);
                    timeControlComponent = new TimeControlResultComponent();
                    pointsControlComponent = new PointsControlResultComponent();
                    timeBandControlResultComponent = new TimeBandControlResultCompenent();
                    bonusPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    skillsResultComponent = new SkillsResultComponent(Result);
                    prePointResultComponent = new PrePointResultComponent(Result.cardNumbers);

                    // sequencesComplete holds the names of completed sequences per set, and its
                    // Count serves as the number completed so far in the bonus, range and ordinal
                    // calculations further down.
                    sequencesComplete = new Dictionary<int, List<string>>();
                    sequenceBonuses = new Dictionary<GaldaVio.SiTimingBase.ComplexScoringConfig.Sequence, ResultDetailTotal>();
                    numSequencesCompletePerCard = new Dictionary<int, Dictionary<CardNumber, int>>();

                    // Punches gathered so far for team-wide sets; per-card sets use
                    // currentSequencePerCard instead, and only one of the two is ever filled for a
                    // given set.
                    currentSequenceTeam = new Dictionary<int, List<TeamPunch>>();

                    currentSequencePerCard = new Dictionary<int, Dictionary<CardNumber, List<TeamPunch>>>();
                    sequencesActive = new Dictionary<int, List<string>>();
                    sequencesNotCompletedPenalties = new Dictionary<GaldaVio.SiTimingBase.ComplexScoringConfig.Sequence, ResultDetailTotal>();

                    sequencesBonusPenaltyRangesBonuses = new Dictionary<int, ResultDetailTotal>();
                    // contiguousCorrectSequences counts completions since the last reset that
                    // discarded unfinished punches, and maxContiguousCorrectSequences keeps the
                    // longest such run, which is what the contiguous range bonus reads.
                    contiguousCorrectSequences = new Dictionary<int, int>();
                    maxContiguousCorrectSequences = new Dictionary<int, int>();
                    // Null means the set's start control has not been punched yet; ProcessPunch
                    // stores the time of the first visit only.
                    sequencesStartControlTimes = new Dictionary<int, TimeSpan?>();

                    foreach (var item in Result.course.ComplexScoringConfig.SequenceSettings)
                    {
                        sequencesComplete.Add(item.SequenceSetNumber, new List<string>());
                        numSequencesCompletePerCard.Add(item.SequenceSetNumber, new Dictionary<CardNumber, int>());

                        currentSequenceTeam.Add(item.SequenceSetNumber, new List<TeamPunch>());

                        currentSequencePerCard.Add(item.SequenceSetNumber, new Dictionary<CardNumber, List<TeamPunch>>());
                        sequencesActive.Add(item.SequenceSetNumber, new List<string>());
                        contiguousCorrectSequences.Add(item.SequenceSetNumber, 0);
                        maxContiguousCorrectSequences.Add(item.SequenceSetNumber, 0);
                        sequencesStartControlTimes.Add(item.SequenceSetNumber, null);

                        foreach (var cardNumber in Result.cardNumbers)
                        {
                            currentSequencePerCard[item.SequenceSetNumber].Add(cardNumber, new List<TeamPunch>());
                            numSequencesCompletePerCard[item.SequenceSetNumber].Add(cardNumber, 0);
                        }

                    }

                }

                /// <summary>
                /// Linear search by set number. It returns null when no set matches, and
                /// ProcessPunch then skips all sequence handling for that control.
                /// </summary>
                private SequenceSettings GetSequenceSettings(int sequenceSetNumber)
                {
                    foreach (var item in Result.course.ComplexScoringConfig.SequenceSettings)
                    {
                        if (item.SequenceSetNumber == sequenceSetNumber) return item;
                    }
                    return null;
                }

                /// <summary>
                /// True for both per-card types. Per-card sets keep a separate punch list for each
                /// card, and the even-distribution type also limits how many sequences each card
                /// may complete.
                /// </summary>
                private bool PerCard(SequenceSettings settings)
                {
                    return settings.Type == SequenceType.PerCard ||
                                        settings.Type == SequenceType.PerCardEvenDistribution;
                }

                /// <summary>
                /// Rejects the punch when revisits are disallowed and the same control, compared
                /// with ==, is already among the gathered punches, and notes "Visited before" on
                /// the line. A rejected punch is not appended, so the gathered sequence stays as it
                /// was.
                /// </summary>
                private bool ValidPunch(SequenceSettings settings, CourseControl punchAt, TeamPunch[] sequenceSoFar, ResultLine line)
                {
                    if (!settings.AllowSameControlRevisit)
                    {
                        foreach (var pastPunch in sequenceSoFar)
                        {
                            if (pastPunch.Control == punchAt)
                            {
                                line.AddNote("Visited before");
                                return false;
                            }
                        }
                    }

                    return true;
                }


                /// <summary>
                /// Returns the first sequence in the set whose order has exactly as many entries as
                /// there are gathered punches, and whose every entry matches some punch by
                /// NameInSequences. Example: with order A, X (free), B and punches A, B, X, A is
                /// found at 0, X is searched from 0 and found at 2, and B is searched from 1 and
                /// found at 1, so the sequence matches.
                /// </summary>
                private GaldaVio.SiTimingBase.ComplexScoringConfig.Sequence FindCompletedSequence(SequenceSettings settings, TeamPunch[] sequenceSoFar)
                {
                    foreach (var sequence in settings.Sequence)
                    {
                        // Only an exact length match is tried, so any extra gathered punches
                        // prevent a match until a reset clears them.
                        if (sequence.SequenceOrder.Length == sequenceSoFar.Length)
                        {
                            bool validSequence = true;
                            int lastPositionSeen = -1;
                            foreach (var order in sequence.SequenceOrder)
                            {
                                // A fixed-order entry is searched only after the position of the
                                // previous fixed entry, so with order A, B the punches B, A fail
                                // because B is searched from position 2. A free-order entry is
                                // searched from the start.
                                int currentPosition = 0;
                                if (!order.FreeOrder)
                                {
                                    currentPosition = lastPositionSeen + 1;
                                }

                                int? controlPosition = null;
                                for (int i = currentPosition; i < sequenceSoFar.Length; i++)
                                {
                                    // Each gathered punch was appended only when its control had a
                                    // SequenceControl with a non-null NameInSequences, so this
                                    // chain is set for every element.
                                    if (sequenceSoFar[i].Control.ComplexScoringConfig.SequenceControl.NameInSequences == order.NameInSequences)
                                    {
                                        controlPosition = i;
                                        break;
                                    }
                                }

                                if (controlPosition == null)
                                {
                                    validSequence = false;
                                    break;
                                }

                                // Free-order matches leave lastPositionSeen unchanged, so they do
                                // not constrain where the following fixed entries may appear.
                                if (!order.FreeOrder)
                                {
                                    lastPositionSeen = controlPosition.Value;
                                }
                            }

                            if (validSequence)
                            {
                                return sequence;
                            }
                        }
                    }
                    return null;
                }

                /// <summary>
                /// Builds the bonus details for a newly completed sequence and records it. The
                /// number of sequences already completed in the set, plus one for this completion,
                /// serves as this completion's ordinal. For that reason the name is added to
                /// sequencesComplete only at the end, after those counts have been read.
                /// </summary>
                private void CompleteSequence(SequenceSettings settings, GaldaVio.SiTimingBase.ComplexScoringConfig.Sequence sequence, ResultLine line, TeamPunch[] punches)
                {
                    line.AddNote(sequence.SequenceName + " complete");

                    var  details = new List<ResultDetailBase>();

                    if (sequence.TimeControl != null)
                    {
                        details.Add(timeControlComponent.ProcessPunch(Result, line, null, sequence.TimeControl));
                    }

                    if (sequence.PointsControl != null)
                    {
                        details.Add(pointsControlComponent.ProcessPunch(Result, line, sequence.PointsControl));
                    }

                    // Example: with two sequences already complete and MinNumberSequences of 3, 2
                    // + 1 = 3 meets the minimum, so the bonus applies to this third completion.
                    if (sequence.SequenceBonusWithMultipliedPoints != null && (sequencesComplete[settings.SequenceSetNumber].Count + 1) >= sequence.SequenceBonusWithMultipliedPoints.MinNumberSequences)
                    {

                        if (sequence.SequenceBonusWithMultipliedPoints.BonusPenaltyTimeOrPoints != null)
                        {
                            foreach (var item in sequence.SequenceBonusWithMultipliedPoints.BonusPenaltyTimeOrPoints)
                            {
                                details.Add(bonusPenaltyComponent.ProcessPunch(Result, line, null, item));
                            }
                        }

                        if (sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints != null)
                        {
                            // The multiplied points use the named multiplier's current value.
                            // ResetMultiplierTo is applied afterwards, so the reset affects only
                            // later uses and not this bonus.
                            details.Add(pointsControlComponent.ProcessPunch(Result, line, sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.PointsControl, multiplierControlComponent.GetMultiplier(sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.MultiplierNumber)));

                            if (sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.ResetMultiplierTo != null)
                            {
                                multiplierControlComponent.SetMultiplier(sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.MultiplierNumber, sequence.SequenceBonusWithMultipliedPoints.MultipliedPoints.ResetMultiplierTo.Value);
                            }
                        }
                    }

                    if (sequence.SequenceBands != null)
                    {
                        // time stays null when a needed punch time or estimate is missing, and
                        // then no band detail is added.
                        TimeSpan? time;
                        switch (sequence.SequenceBands.BandTimeType)
                        {
                            // Start-based types use the earliest time of the first gathered punch,
                            // and end-based types use the latest time of the last gathered punch.
                            case SequenceBandTimeType.TimeAtStartSequence:
                                time = MinPunchTime(punches[0]);
                                break;
                            case SequenceBandTimeType.TimeAtEndSequence:
                                time = MaxPunchTime(punches[punches.Length - 1]);
                                break;
                            case SequenceBandTimeType.TimeTakenForSequence:
                                var end = MaxPunchTime(punches[punches.Length - 1]);
                                var start = MinPunchTime(punches[0]);

                                time = (end == null || start == null) ? (TimeSpan?)null : end.Value - start.Value;

                                // The elapsed time is shown on the line as a note before being
                                // scored against the bands.
                                line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(time));
                                break;
                            // Scores how far the elapsed time is from the entrant's manual
                            // estimate, in either direction: with an estimate of 9:00, elapsed
                            // times of 10:00 and 8:00 both give 1:00. A missing estimate name
                            // throws, while a missing estimate value only adds a note.
                            case SequenceBandTimeType.DifferenceFromEstimate:
                                var startTime = MinPunchTime(punches[0]);
                                var endtime = MaxPunchTime(punches[punches.Length - 1]);

                                if (startTime == null || endtime == null)
                                {
                                    line.AddNote("Null time taken");
                                    time = null;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(sequence.EstimateManualValueName))
                                    {
                                        throw new ApplicationException("Unspecified estimate name for sequence " + sequence.SequenceName);
                                    }
                                    // The as cast yields null for any value that is not
                                    // ManualValueSeconds, and that case is handled the same as no
                                    // estimate.
                                    var estimatedTime = Result.entry.GetManualValue(sequence.EstimateManualValueName) as ManualValueSeconds;
                                    if (estimatedTime == null)
                                    {
                                        line.AddNote("No estimate");
                                        time = null;
                                    }
                                    else
                                    {
                                        var elapsed = endtime.Value - startTime.Value;

                                        line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(elapsed));

                                        time = TimeFunctions.Abs(elapsed - estimatedTime.ValueAsTimeSpan);
                                    }

                                }
                                break;
                            // Measures from the time stored when the set's start control was first
                            // punched to the end of this sequence; if the start control was never
                            // punched, no band detail is added.
                            case SequenceBandTimeType.SinceSequencesStartControl:
                                var startControlTimeNullableLeft = sequencesStartControlTimes[settings.SequenceSetNumber];

                                if (startControlTimeNullableLeft == null)
                                {
                                    time = null;
                                    line.AddNote("Not started");
                                }
                                else
                                {
                                    // The latest time of the final punch is used here, as in
                                    // the other end-based band types.
                                    var endTimeNullableLeft = MaxPunchTime(punches[punches.Length - 1]);

                                    if (endTimeNullableLeft == null)
                                    {
                                        time = null;
                                        line.AddNote("Null time");
                                    }
                                    else
                                    {
                                        time = endTimeNullableLeft - startControlTimeNullableLeft;
                                        line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(time.Value));
                                    }
                                }



                                break;
                            default:
                                throw new ApplicationException("Unknown Sequence Band Time Type: " + sequence.SequenceBands.BandTimeType.ToString());
                        }

                        if (time != null)
                        {
                            details.Add(timeBandControlResultComponent.ProcessPunch(Result, line, time.Value, sequence.SequenceBands.TimeBandControl));
                        }
                    }

                    // Passes the same ordinal as the multiplied-points check, so the first
                    // completion in a set counts as 1.
                    if (sequence.BonusPenaltyRange != null)
                    {
                        details.Add(bonusPenaltyRangeResultComponent.AddRangeResultToCurrentLine(Result, line, sequence.BonusPenaltyRange, sequencesComplete[settings.SequenceSetNumber].Count + 1));
                    }

                    if (sequence.SkillsCheckResultTotalSkillLevel != null)
                    {
                        details.Add(skillsResultComponent.ProcessSkillsCheckResultTotalSkillLevel(Result, line, null, sequence.SkillsCheckResultTotalSkillLevel));
                    }


                    // sequenceBonuses.Add throws if the sequence is already a key. CanComplete's
                    // name check keeps a sequence from being completed twice within its set.
                    sequencesComplete[settings.SequenceSetNumber].Add(sequence.SequenceName);
                    sequenceBonuses.Add(sequence, new ResultDetailTotal(Result, details.ToArray()));
                    // Each completion extends the current run, and the maximum is updated straight
                    // away so that a later reset to zero does not lose it.
                    contiguousCorrectSequences[settings.SequenceSetNumber]++;
                    maxContiguousCorrectSequences[settings.SequenceSetNumber] = Math.Max(maxContiguousCorrectSequences[settings.SequenceSetNumber], contiguousCorrectSequences[settings.SequenceSetNumber]);
                }

                /// <summary>
                /// Decides whether a matched sequence may be awarded and adds a note giving the
                /// reason when it may not. A sequence already completed in the set is refused. A
                /// secondary sequence needs every one of its control names to appear in some
                /// already completed non-secondary sequence of the same set.
                /// </summary>
                private bool CanComplete(SequenceSettings settings, GaldaVio.SiTimingBase.ComplexScoringConfig.Sequence sequence, ResultLine line)
                {
                    if (sequencesComplete[settings.SequenceSetNumber].Contains(sequence.SequenceName))
                    {
                        line.AddNote("Already complete");
                        return false;
                    }

                    if (sequence.SecondarySequence)
                    {
                        foreach (var order in sequence.SequenceOrder)
                        {
                            bool hasBeenVisited = false;

                            foreach (var seq in settings.Sequence)
                            {
                                if (sequencesComplete[settings.SequenceSetNumber].Contains(seq.SequenceName) && !seq.SecondarySequence)
                                {
                                    foreach (var seqOrder in seq.SequenceOrder)
                                    {
                                        if (seqOrder.NameInSequences == order.NameInSequences)
                                        {
                                            hasBeenVisited = true;
                                            break;
                                        }
                                    }

                                    if (hasBeenVisited) break;
                                }
                            }

                            if (!hasBeenVisited)
                            {
                                line.AddNote("Not visited " + order.NameInSequences + " before");
                                return false;
                            }
                        }
                    }

                    if (sequence.PrePointRequired != null)
                    {
                        // The pre-point component is first asked whether the requirement fails and
                        // is then given that outcome to process, so its processing runs even when
                        // completion is refused.
                        bool invalidPrePointRequired = prePointResultComponent.InvalidPrePointRequired(Result, line, sequence.PrePointRequired);
                        prePointResultComponent.ProcessPrePointRequired(Result, line, invalidPrePointRequired, sequence.PrePointRequired);
                        if (invalidPrePointRequired)
                        {
                            return false;
                        }

                    }

                    return true;
                }

                /// <summary>
                /// The minimum number of sequences each card should complete under even
                /// distribution, by integer division: 5 sequences over 2 cards gives 2.
                /// </summary>
                private int MinPerCard(SequenceSettings settings)
                {
                    return settings.Sequence.Length / Result.cardNumbers.Length;
                }
                /// <summary>
                /// Counts the slots above the minimum that no card has used yet: the remainder of
                /// sequences over cards, less each card's completions above the minimum. Example: 5
                /// sequences and 2 cards leave a remainder of 1, and once one card has 3
                /// completions the result is 0.
                /// </summary>
                private int ExcessRemaining(SequenceSettings settings)
                {
                    var excess = settings.Sequence.Length % Result.cardNumbers.Length;

                    if (excess > 0)
                    {
                        foreach (var card in Result.cardNumbers)
                        {
                            if (numSequencesCompletePerCard[settings.SequenceSetNumber][card] > MinPerCard(settings))
                            {
                                excess -= numSequencesCompletePerCard[settings.SequenceSetNumber][card] - MinPerCard(settings);
                            }
                        }
                    }

                    return excess;
                }

                /// <summary>
                /// Clears the gathered punches for the set: the single team list, or in per-card
                /// sets the list of each card on this punch. When the call does not follow a
                /// completion and AutoReset is on, discarding unfinished punches ends the
                /// contiguous run, so contiguousCorrectSequences drops to zero.
                /// </summary>
                private void Reset(SequenceSettings settings, TeamPunch punch, ResultLine line, bool justCompletedSequence)
                {
                    if (!PerCard(settings))
                    {
                        if (!justCompletedSequence && settings.AutoReset && currentSequenceTeam[settings.SequenceSetNumber].Count > 0)
                        {
                            contiguousCorrectSequences[settings.SequenceSetNumber] = 0;
                        }

                        currentSequenceTeam[settings.SequenceSetNumber].Clear();
                    }
                    else
                    {
                        foreach (var cardNumber in punch.CardNumbersPunched)
                        {
                            if (!justCompletedSequence && settings.AutoReset && currentSequencePerCard[settings.SequenceSetNumber][cardNumber].Count > 0)
                            {
                                contiguousCorrectSequences[settings.SequenceSetNumber] = 0;
                            }

                            currentSequencePerCard[settings.SequenceSetNumber][cardNumber].Clear();
                        }
                    }

                    // ResetNote is added on every reset, including the auto resets after a
                    // completion and the ResetBefore and ResetAfter resets.
                    if (!string.IsNullOrEmpty(settings.ResetNote))
                    {
                        line.AddNote(settings.ResetNote);
                    }
                }

                /// <summary>
                /// Marks the punch invalid when its control requires sequences that are not yet
                /// complete. Every missing sequence gets its own note, not just the first.
                /// Completion is judged from sequencesComplete at the moment of the punch, so a
                /// sequence finished later does not help.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;

                    if (punch.Control.ComplexScoringConfig.SequenceCompleteRequiredControl != null)
                    {
                        foreach (var item in punch.Control.ComplexScoringConfig.SequenceCompleteRequiredControl)
                        {
                            if (!sequencesComplete[item.SequenceSetNumber].Contains(item.SequenceName))
                            {
                                line.AddNote("Not completed " + item.SequenceName);
                                invalid = true;
                            }
                        }
                    }


                    return invalid;
                }

                /// <summary>
                /// Invalid punches are skipped entirely. For valid ones, the multiplier, skills and
                /// pre-point components are updated before the sequence handling, so a sequence
                /// completed by this same punch uses the updated multiplier and pre-point
                /// registrations. The set's start control time is handled last.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        multiplierControlComponent.ProcessPunch(line, punch.Control, MinPunchTime(punch));

                        if (punch.Control.ComplexScoringConfig.SequenceBonusLevelControl != null && punch.Control.ComplexScoringConfig.SequenceBonusLevelControl.SkillsControl != null)
                        {
                            skillsResultComponent.ProcessSkillsControl(line, punch.Control, punch.Control.ComplexScoringConfig.SequenceBonusLevelControl.SkillsControl);
                        }

                        if (punch.Control.ComplexScoringConfig.PrePointRegister != null)
                        {
                            foreach (var item in punch.Control.ComplexScoringConfig.PrePointRegister)
                            {
                                // Registers the pre-point for the cards on this punch, with the
                                // punch's earliest and latest times.
                                prePointResultComponent.RegsiterPrePoint(item, punch.CardNumbersPunched, MinPunchTime(punch), MaxPunchTime(punch));
                            }
                        }

                        // A control can mark a compulsory sequence as active. It is recorded once,
                        // and AfterAllPunches then penalises that sequence if it was not
                        // completed.
                        if (punch.Control.ComplexScoringConfig.CompulsorySequenceActive != null && !sequencesActive[punch.Control.ComplexScoringConfig.CompulsorySequenceActive.SequenceSetNumber].Contains(punch.Control.ComplexScoringConfig.CompulsorySequenceActive.SequenceName))
                        {
                            sequencesActive[punch.Control.ComplexScoringConfig.CompulsorySequenceActive.SequenceSetNumber].Add(punch.Control.ComplexScoringConfig.CompulsorySequenceActive.SequenceName);
                        }

                        if (punch.Control.ComplexScoringConfig.SequenceControl != null)
                        {

                            var item = GetSequenceSettings(punch.Control.ComplexScoringConfig.SequenceControl.SequenceSetNumber);
                            if (item != null)
                            {
                                // ResetBefore clears the gathered punches before this one is
                                // added, so this punch begins a new sequence.
                                if (punch.Control.ComplexScoringConfig.SequenceControl.ResetBefore)
                                {
                                    Reset(item, punch, line, false);
                                }

                                if (punch.Control.ComplexScoringConfig.SequenceControl.NameInSequences != null)
                                {
                                    if (!PerCard(item))
                                    {

                                        // In team sets, every card's punch feeds the one shared
                                        // list.
                                        if (ValidPunch(item, punch.Control, currentSequenceTeam[item.SequenceSetNumber].ToArray(), line))
                                        {
                                            currentSequenceTeam[item.SequenceSetNumber].Add(punch);

                                            var completedSequence = FindCompletedSequence(item, currentSequenceTeam[item.SequenceSetNumber].ToArray());
                                            if (completedSequence != null)
                                            {
                                                // When the match cannot be awarded, AutoReset still
                                                // clears the gathered punches, so they cannot be
                                                // reused toward another sequence.
                                                if (CanComplete(item, completedSequence, line))
                                                {
                                                    CompleteSequence(item, completedSequence, line, currentSequenceTeam[item.SequenceSetNumber].ToArray());
                                                }

                                                if (item.AutoReset)
                                                {
                                                    Reset(item, punch, line, true);
                                                }


                                            }
                                            else if (punch.Control.ComplexScoringConfig.SequenceControl.AlwaysLastInSequence && currentSequenceTeam[item.SequenceSetNumber].Count > 1)
                                            {
                                                // A control marked AlwaysLastInSequence that ends no
                                                // sequence, after at least one earlier gathered
                                                // punch, means the gathered punches form no valid
                                                // sequence. Only a note is added here, and the
                                                // punches are kept.
                                                if (!string.IsNullOrEmpty(item.InvalidNote))
                                                {
                                                    line.AddNote(item.InvalidNote);
                                                }
                                                else
                                                {
                                                    line.AddNote("Invalid sequence");
                                                }

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Holds the names completed by earlier cards on this same
                                        // punch. A later card that matches the same sequence skips
                                        // CanComplete and its notes instead of completing it
                                        // again.
                                        var aleradyCompleted = new List<string>();
                                        foreach (var punchedCard in punch.CardNumbersPunched)
                                        {
                                            if (ValidPunch(item, punch.Control, currentSequencePerCard[item.SequenceSetNumber][punchedCard].ToArray(), line))
                                            {
                                                currentSequencePerCard[item.SequenceSetNumber][punchedCard].Add(punch);


                                                var completedSequence = FindCompletedSequence(item, currentSequencePerCard[item.SequenceSetNumber][punchedCard].ToArray());
                                                if (completedSequence != null)
                                                {
                                                    if (!aleradyCompleted.Contains(completedSequence.SequenceName))
                                                    {
                                                        if (CanComplete(item, completedSequence, line))
                                                        {
                                                            bool complete = true;
                                                            // Even distribution refuses a card that already has
                                                            // its minimum when no excess slots remain. Example:
                                                            // 4 sequences over 2 cards give a minimum of 2 and
                                                            // no excess, so a card's third matched sequence is
                                                            // refused.
                                                            if (item.Type == SequenceType.PerCardEvenDistribution && numSequencesCompletePerCard[item.SequenceSetNumber][punchedCard] >= MinPerCard(item) && ExcessRemaining(item) == 0)
                                                            {
                                                                complete = false;

                                                                string note = "Already completed sequence";
                                                                if (MinPerCard(item) > 1)
                                                                {
                                                                    note += "s";
                                                                }

                                                                line.AddNote(note);
                                                            }

                                                            if (complete)
                                                            {
                                                                CompleteSequence(item, completedSequence, line, currentSequencePerCard[item.SequenceSetNumber][punchedCard].ToArray());
                                                                // The per-card count is raised after
                                                                // CompleteSequence, so ExcessRemaining on later
                                                                // punches reflects this completion.
                                                                numSequencesCompletePerCard[item.SequenceSetNumber][punchedCard]++;
                                                                aleradyCompleted.Add(completedSequence.SequenceName);
                                                            }



                                                        }
                                                    }


                                                    if (item.AutoReset)
                                                    {
                                                        // Clears the list of every card on this punch, so
                                                        // cards later in this loop start from an empty list
                                                        // before this punch is appended to theirs.
                                                        Reset(item, punch, line, true);
                                                    }
                                                }
                                                else if (punch.Control.ComplexScoringConfig.SequenceControl.AlwaysLastInSequence && currentSequencePerCard[item.SequenceSetNumber][punchedCard].Count > 1)
                                                {
                                                    // Same handling as the team case: only a note is
                                                    // added, and this card's gathered punches are kept.
                                                    if (!string.IsNullOrEmpty(item.InvalidNote))
                                                    {
                                                        line.AddNote(item.InvalidNote);
                                                    }
                                                    else
                                                    {
                                                        line.AddNote("Invalid sequence");
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }

                                // ResetAfter clears the gathered punches, including this one,
                                // after any completion check has run.
                                if (punch.Control.ComplexScoringConfig.SequenceControl.ResetAfter)
                                {
                                    Reset(item, punch, line, false);
                                }
                            }
                        }


                        // Only the first punch at a set's start control is kept, using its
                        // earliest time. A later visit gets "Already visited" and leaves the
                        // stored time unchanged.
                        if (punch.Control.ComplexScoringConfig.SequencesStartControl != null)
                        {
                            if (sequencesStartControlTimes[punch.Control.ComplexScoringConfig.SequencesStartControl.SequenceSetNumber] != null)
                            {
                                line.AddNote("Already visited");
                                return;
                            }

                            sequencesStartControlTimes[punch.Control.ComplexScoringConfig.SequencesStartControl.SequenceSetNumber] = MinPunchTime(punch);

                        }
                    }
                }

                /// <summary>
                /// Adds a "Not complete" line for each compulsory sequence that was not completed
                /// and is either always active or was activated by a punch, with its penalty if one
                /// is configured. Then, for each set with bonus/penalty ranges, it scores either
                /// the longest contiguous run or the total number of completed sequences.
                /// </summary>
                public override void AfterAllPunches()
                {
                    foreach (var item in Result.course.ComplexScoringConfig.SequenceSettings)
                    {
                        foreach (var seq in item.Sequence)
                        {
                            if (seq.CompulsorySequence != null)
                            {
                                if (seq.CompulsorySequence.AlwaysActive || sequencesActive[item.SequenceSetNumber].Contains(seq.SequenceName))
                                {
                                    if (!sequencesComplete[item.SequenceSetNumber].Contains(seq.SequenceName))
                                    {
                                        // These lines have no punch, so DescriptionForNoPunch
                                        // names the sequence instead.
                                        var line = new ResultLine(Result, null, false);
                                        line.DescriptionForNoPunch = "Sequence " + seq.SequenceName;
                                        line.AddNote("Not complete");
                                        ResultDetailTotal penalty = null;
                                        if (seq.CompulsorySequence.BonusPenaltyTimeOrPoints != null)
                                        {
                                            penalty = bonusPenaltyComponent.ProcessPunch(Result, line, null, seq.CompulsorySequence.BonusPenaltyTimeOrPoints);
                                        }

                                        // The entry is stored even when no penalty is configured,
                                        // with a null value.
                                        sequencesNotCompletedPenalties.Add(seq, penalty);
                                        Result.AddLine(line);
                                    }
                                }
                            }
                        }

                        if (item.SequenceBonusPenaltyRanges != null)
                        {
                            int num;
                            // Example: two completions, a reset that discards unfinished punches,
                            // then one more completion give a longest run of 2 but a total of 3.
                            if (item.SequenceBonusPenaltyRanges.IsContiguous)
                            {
                                num = maxContiguousCorrectSequences[item.SequenceSetNumber];
                            }
                            else
                            {
                                num = sequencesComplete[item.SequenceSetNumber].Count;
                            }

                            sequencesBonusPenaltyRangesBonuses.Add(item.SequenceSetNumber, bonusPenaltyRangeResultComponent.AddRangeResultLines(Result, item.SequenceBonusPenaltyRanges.BonusPenaltyRange, num, item.SequenceBonusPenaltyRanges.Label));
                        }


                    }
                }
            }

        }
    }
}
