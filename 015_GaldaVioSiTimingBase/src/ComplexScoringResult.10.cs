/*
 * Holds several nested result processors for complex scoring: sequences, snap groups, snap
 * sectors, coordinated item delivery, and the setup of deal groups. Each processor reports through
 * ProcessorApplies whether its settings section of the course's ComplexScoringConfig is present,
 * and is then given punches one at a time through ProcessPunch. State is kept per result in
 * dictionaries and lists keyed by group name, card number or item name, and ExportColumns adds
 * columns after those of the base class. The processors built on ResultProcessorBaseOld set up
 * their state in the constructor and return invalidity from ProcessPunch. Those built on
 * ResultProcessorBaseNew set up state in InitaliseStorage and answer invalidity through a separate
 * IsInvalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class SequenceResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// For each sequence set the columns are added in a fixed order: the completed
                /// count, one flag per sequence, one bonus per sequence, a flag and a penalty for
                /// each compulsory sequence, the optional range bonus, and last a total of the
                /// details gathered for that set.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        // Starting from the base columns keeps them first, with the sequence
                        // columns after them.
                        List<ExportColumn> results = new List<ExportColumn>(base.ExportColumns);
                        foreach (ComplexScoringConfig.SequenceSettings sequenceSetting in Result.course.ComplexScoringConfig.SequenceSettings)
                        {
                            // The count is the number of items held in sequencesComplete under
                            // this set's SequenceSetNumber.
                            results.Add(new ExportColumnInt(Result.entryConcrete, sequencesComplete[sequenceSetting.SequenceSetNumber].Count, "Sequences Complete"));
                            // Only the bonuses and penalties of this set are gathered here, so
                            // each set gets its own "Sequences Total" rather than a running total
                            // over all sets.
                            List<ResultDetailBase> detailTotalArray = new List<ResultDetailBase>();
                            foreach (ComplexScoringConfig.Sequence sequence in sequenceSetting.Sequence)
                            {
                                // A recorded bonus gives "True", and anything else gives an empty
                                // string rather than "False", so the cell is blank.
                                results.Add(new ExportColumnString(Result.entryConcrete, sequenceBonuses.ContainsKey(sequence) ? "True" : String.Empty, "Sequence " + sequence.SequenceName));
                            }
                            // A separate loop puts every flag column of the set before every bonus
                            // column; merging the loops would interleave the two kinds of column.
                            foreach (ComplexScoringConfig.Sequence sequence in sequenceSetting.Sequence)
                            {
                                ResultDetailBase bonus = null;
                                if (sequenceBonuses.ContainsKey(sequence))
                                {
                                    bonus = sequenceBonuses[sequence];
                                }
                                // The column is added even when bonus is null, so every entry gets
                                // the same columns in the same places, whatever it achieved.
                                results.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, bonus, "Sequence Bonus " + sequence.SequenceName));
                                if (bonus != null)
                                {
                                    detailTotalArray.Add(bonus);
                                }
                            }
                            foreach (ComplexScoringConfig.Sequence sequence in sequenceSetting.Sequence)
                            {
                                // Only sequences with a CompulsorySequence setting get the
                                // not-complete columns.
                                if (sequence.CompulsorySequence != null)
                                {
                                    // The logic here is the reverse of the bonus flag: "False"
                                    // appears when a not-completed penalty is recorded, and the
                                    // cell is blank otherwise.
                                    results.Add(new ExportColumnString(Result.entryConcrete, sequencesNotCompletedPenalties.ContainsKey(sequence) ? "False" : String.Empty, "SequenceNotComplete " + sequence.SequenceName));
                                }
                            }
                            foreach (ComplexScoringConfig.Sequence sequence in sequenceSetting.Sequence)
                            {
                                if (sequence.CompulsorySequence != null)
                                {
                                    ResultDetailBase penalty = null;
                                    if (sequencesNotCompletedPenalties.ContainsKey(sequence))
                                    {
                                        penalty = sequencesNotCompletedPenalties[sequence];
                                    }
                                    results.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, penalty, "SequenceNotCompletePenalty " + sequence.SequenceName));
                                    if (penalty != null)
                                    {
                                        detailTotalArray.Add(penalty);
                                    }
                                }
                            }
                            // The range bonus column exists only when the set has ranges
                            // configured; it holds null when this result has no entry for the set
                            // number.
                            if (sequenceSetting.SequenceBonusPenaltyRanges != null)
                            {

                                ResultDetailTotal bonus = null;
                                if (sequencesBonusPenaltyRangesBonuses.ContainsKey(sequenceSetting.SequenceSetNumber))
                                {
                                    bonus = sequencesBonusPenaltyRangesBonuses[sequenceSetting.SequenceSetNumber];
                                    detailTotalArray.Add(bonus);
                                }
                                results.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, bonus, "Sequences Complete Bonus"));
                            }
                            // The total is built from whatever was gathered above; for example,
                            // two bonuses and one penalty give a ResultDetailTotal over three
                            // details.
                            results.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, new ResultDetailTotal(Result, detailTotalArray.ToArray()), "Sequences Total"));
                        }
                        return results.ToArray();
                    }
                }
            }
            /// <summary>
            /// Counts visits to configured snap groups; once a group has received NumberWithinGroup
            /// accepted sets of punches, the time between its first and last punch is handed to
            /// SnapResultComponent. Groups that never complete can receive a NotSnap bonus or
            /// penalty line after all punches.
            /// </summary>
            private class SnapResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Created only when the processor applies, so it stays null otherwise.
                /// </summary>
                private SnapResultComponent snapResultComponent;
                private OpenBandResultComponent openBandComponent = new OpenBandResultComponent();
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                /// <summary>
                /// The group dictionaries below are keyed by group name and get one entry for each
                /// configured SnapGroup in the constructor; ProcessPunch indexes them directly by
                /// name.
                /// </summary>
                private Dictionary<string, ComplexScoringConfig.SnapGroup> groupNameToGroup = new Dictionary<string, ComplexScoringConfig.SnapGroup>();
                /// <summary>
                /// First and last times start as null and are filled when the group's first
                /// accepted control is punched.
                /// </summary>
                private Dictionary<string, TimeSpan?> groupsToFirstPunch = new Dictionary<string, TimeSpan?>();
                private Dictionary<string, TimeSpan?> groupsToLastPunch = new Dictionary<string, TimeSpan?>();
                private Dictionary<string, int> groupsToSetsOfPunches = new Dictionary<string, int>();
                private Dictionary<string, List<CardNumber>> groupsToCardNumbersPunched = new Dictionary<string, List<CardNumber>>();
                private Dictionary<string, List<CourseControl>> groupsToControlsDipped = new Dictionary<string, List<CourseControl>>();
                /// <summary>
                /// Name of the most recent round start control; null until one is punched, and used
                /// as a prefix for group names.
                /// </summary>
                private string currentRoundName;
                /// <summary>
                /// Per card, the time from which since-last-snap timing is measured; it starts at
                /// zero and is reset by round starts and by snap controls.
                /// </summary>
                private Dictionary<CardNumber, TimeSpan> cardToLastSnapTime = new Dictionary<CardNumber, TimeSpan>();
                private MultiplierControlComponent multiplierControlComponent;
                /// <summary>
                /// All state is built only when ProcessorApplies; Dictionary.Add throws if two snap
                /// groups share a name.
                /// </summary>
                public SnapResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    if (ProcessorApplies)
                    {
                        snapResultComponent = new SnapResultComponent(Result.course.ComplexScoringConfig.SnapSettings.SnapWord);
                        multiplierControlComponent = new MultiplierControlComponent(result);
                        foreach (ComplexScoringConfig.SnapGroup snapGroup in Result.course.ComplexScoringConfig.SnapSettings.SnapGroup)
                        {
                            groupNameToGroup.Add(snapGroup.GroupName, snapGroup);
                            groupsToFirstPunch.Add(snapGroup.GroupName, null);
                            groupsToLastPunch.Add(snapGroup.GroupName, null);
                            groupsToSetsOfPunches.Add(snapGroup.GroupName, 0);
                            groupsToCardNumbersPunched.Add(snapGroup.GroupName, new List<CardNumber>());
                            groupsToControlsDipped.Add(snapGroup.GroupName, new List<CourseControl>());
                        }
                        // Every card gets an entry, so the indexer lookups in ProcessPunch find a
                        // value for any card in Result.cardNumbers.
                        foreach (CardNumber card in result.cardNumbers)
                        {
                            cardToLastSnapTime.Add(card, TimeSpan.Zero);
                        }
                    }
                }
                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.SnapSettings != null; }
                }

                /// <summary>
                /// Returns true only when a group completes out of time and its SnapControl has
                /// PunchInvalidIfTooLate set; a punch that is already invalid skips all processing,
                /// including the multiplier.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    bool invalid = false;
                    if (!alreadyInvalid)
                    {
                        // The multiplier component gets every punch that is not already invalid,
                        // before any snap logic, together with the punch's MinPunchTime.
                        multiplierControlComponent.ProcessPunch(line, punch.Control, MinPunchTime(punch));
                        // A round start switches the round prefix and moves every card's last-snap
                        // time to this punch's MaxPunchTime, so since-last-snap timing counts from
                        // the round start.
                        if (punch.Control.ComplexScoringConfig.SnapRoundStartControl != null)
                        {
                            currentRoundName = punch.Control.ComplexScoringConfig.SnapRoundStartControl.RoundName;
                            foreach (CardNumber cardNumber in Result.cardNumbers)
                            {
                                cardToLastSnapTime[cardNumber] = MaxPunchTime(punch);
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.ControlGroupControl != null && punch.Control.ComplexScoringConfig.ControlGroupControl.Length != 0)
                        {
                            // Set when any group on the control has a SnapControl, whether or not
                            // the punch is later accepted; this decides the last-snap update at
                            // the end.
                            bool groupsSnapped = false;
                            foreach (ComplexScoringConfig.ControlGroupControl group in punch.Control.ComplexScoringConfig.ControlGroupControl)
                            {
                                if (group.SnapControl != null)
                                {
                                    groupsSnapped = true;
                                    string groupName = group.GroupName;
                                    // For example, round "R1" and group "Red" give the key
                                    // "R1Red", and the dictionary lookups below index by that
                                    // combined key.
                                    if (group.SnapControl.PrependRoundNumberToGroupName)
                                    {
                                        groupName = currentRoundName + group.GroupName;
                                    }
                                    bool bandOk = true;
                                    // With no bands configured the group is always open; with
                                    // bands, at least one must accept the punch's MinPunchTime and
                                    // MaxPunchTime.
                                    if (group.SnapControl.OpenBand != null && group.SnapControl.OpenBand.Length != 0)
                                    {
                                        bandOk = false;
                                        foreach (ComplexScoringConfig.OpenBand openBand in group.SnapControl.OpenBand)
                                        {
                                            if (openBandComponent.IsOpen(openBand, MinPunchTime(punch), MaxPunchTime(punch)))
                                            {
                                                bandOk = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (bandOk)
                                    {
                                        // A control already counted for this group gets only a
                                        // note, and the group's times and counts stay as they
                                        // were.
                                        if (groupsToControlsDipped[groupName].Contains(punch.Control))
                                        {
                                            line.AddNote("Already visited");
                                        }
                                        else
                                        {
                                            groupsToControlsDipped[groupName].Add(punch.Control);
                                            // When TimeIsSinceLastSnap is set, each punch is
                                            // measured from the latest reset among its cards, and
                                            // the group keeps the smallest and largest of these
                                            // elapsed values.
                                            if (Result.course.ComplexScoringConfig.SnapSettings.TimeIsSinceLastSnap)
                                            {
                                                TimeSpan bestTimeForResult = TimeSpan.Zero;
                                                foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                                {
                                                    // This folds TimeFunctions.MaxTime over the
                                                    // last-snap times of the cards on this punch,
                                                    // starting from zero.
                                                    bestTimeForResult = TimeFunctions.MaxTime(new TimeSpan[] { bestTimeForResult, cardToLastSnapTime[cardNumber] });
                                                }

                                                // For example, a bestTimeForResult of 10:02 and a
                                                // MaxPunchTime of 10:05 give an elapsed result of
                                                // 3:00.
                                                TimeSpan result = MaxPunchTime(punch) - bestTimeForResult;
                                                if (!groupsToFirstPunch[groupName].HasValue || groupsToFirstPunch[groupName].Value > result)
                                                {
                                                    groupsToFirstPunch[groupName] = result;
                                                }
                                                if (!groupsToLastPunch[groupName].HasValue || groupsToLastPunch[groupName].Value < result)
                                                {
                                                    groupsToLastPunch[groupName] = result;
                                                }
                                            }
                                            else
                                            {
                                                // Otherwise absolute times are kept: the first time
                                                // is the MinPunchTime of the first accepted control,
                                                // and the last is the largest MaxPunchTime seen.
                                                if (!groupsToFirstPunch[groupName].HasValue)
                                                {
                                                    groupsToFirstPunch[groupName] = MinPunchTime(punch);
                                                }
                                                if (!groupsToLastPunch[groupName].HasValue || groupsToLastPunch[groupName].Value < MaxPunchTime(punch))
                                                {
                                                    groupsToLastPunch[groupName] = MaxPunchTime(punch);
                                                }
                                            }
                                            
                                            // The times above are recorded before this check, so a
                                            // punch that is then disregarded as the same pair
                                            // still widens the group's first and last times.
                                            bool disregardPunch = false;
                                            // When SamePairSnap is off, a punch must bring cards
                                            // new to the group. Every new card is added to the
                                            // group's list here, even if the punch ends up
                                            // disregarded.
                                            if (!Result.course.ComplexScoringConfig.SnapSettings.SamePairSnap)
                                            {
                                                bool wasAlreadyIn = false;
                                                int newInCount = 0;
                                                foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                                {
                                                    if (groupsToCardNumbersPunched[groupName].Contains(cardNumber))
                                                    {
                                                        wasAlreadyIn = true;
                                                    }
                                                    else
                                                    {
                                                        groupsToCardNumbersPunched[groupName].Add(cardNumber);
                                                        newInCount ++; 
                                                    }
                                                }
                                                if (wasAlreadyIn)
                                                {
                                                    // With NumberToPunch set to 2, cards A and B where A
                                                    // is already recorded give newInCount 1, which is
                                                    // less than 2, so the punch is noted as "Same pair".
                                                    // A punch whose cards are all new is never
                                                    // disregarded.
                                                    if (punch.Control.NumberToPunch.HasValue)
                                                    {
                                                        if (newInCount < punch.Control.NumberToPunch.Value)
                                                        {
                                                            line.AddNote("Same pair");
                                                            disregardPunch = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without NumberToPunch, the punch is dropped only
                                                        // when none of its cards is new.
                                                        if (newInCount < 1)
                                                        {
                                                            line.AddNote("Same person");
                                                            disregardPunch = true;
                                                        }
                                                    }
                                                }
                                            }
                                            if (!disregardPunch)
                                            {
                                                // The snap fires only when the count equals
                                                // NumberWithinGroup exactly, so further accepted
                                                // sets push the count past it and do not snap again.
                                                groupsToSetsOfPunches[groupName]++;
                                                if (groupsToSetsOfPunches[groupName] == groupNameToGroup[groupName].NumberWithinGroup)
                                                {
                                                    // For example, a first time of 10:00:00 and a last
                                                    // time of 10:01:30 give 1:30, which is written as a
                                                    // note.
                                                    TimeSpan result = groupsToLastPunch[groupName].Value - groupsToFirstPunch[groupName].Value;
                                                    line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(result));
                                                    // The multiplier stays null unless the group has a
                                                    // MultiplierNumber, in which case it is the value
                                                    // the multiplier component returns for that number.
                                                    decimal? multiplier = null;
                                                    if (groupNameToGroup[groupName].MultiplierNumber.HasValue)
                                                    {
                                                        multiplier = multiplierControlComponent.GetMultiplier(groupNameToGroup[groupName].MultiplierNumber.Value);
                                                    }
                                                    // Snap returns whether the elapsed time earned
                                                    // values in the group's band; false leads to "Not in
                                                    // time".
                                                    bool valuesUsed = snapResultComponent.Snap(Result, line, groupName, groupNameToGroup[groupName].SnapGroupBand, result,multiplier);
                                                    if (!valuesUsed)
                                                    {
                                                        line.AddNote("Not in time");
                                                        // This is the only place in ProcessPunch that sets
                                                        // the punch invalid.
                                                        if (group.SnapControl.PunchInvalidIfTooLate)
                                                        {
                                                            invalid = true;
                                                        }
                                                    }
                                                    else if (groupNameToGroup[groupName].ManualValuePointsBonus != null)
                                                    {
                                                        // The `as` cast yields null both when the named
                                                        // manual value is absent and when it is not a
                                                        // ManualValueDecimal, and both cases get the "value
                                                        // not present" note.
                                                        ManualValueDecimal snapValue = Result.entry.GetManualValue(groupNameToGroup[groupName].ManualValuePointsBonus.ManualValueName) as ManualValueDecimal;
                                                        if (snapValue == null)
                                                        {
                                                            line.AddNote(groupNameToGroup[groupName].ManualValuePointsBonus.Label + " value not present");
                                                        }
                                                        else
                                                        {
                                                            line.AddNote(groupNameToGroup[groupName].ManualValuePointsBonus.Label + " " + snapValue.StringValue(Result.course.Event, false));
                                                            // The ResultDetail is built against Result and line
                                                            // and given the manual value's Value as points in
                                                            // PointsSetNumber; no reference to it is kept here.
                                                            ResultDetail detail = new ResultDetail(Result, line);
                                                            detail.AddPoints(groupNameToGroup[groupName].ManualValuePointsBonus.PointsSetNumber, snapValue.Value);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // This runs for every snapping control, including punches noted as
                            // already visited or outside the band. Each card's reset moves to its
                            // own adjusted punch time, and cards without a time keep their
                            // previous value.
                            if (groupsSnapped)
                            {
                                foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                {
                                    TimeSpan? time = punch.PunchTimeForCard(cardNumber);
                                    if (time.HasValue)
                                    {
                                        cardToLastSnapTime[cardNumber] = AdjustPunchTime(time.Value);
                                    }
                                }
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// After the base processing, range lines are added from the total number of snaps.
                /// Then each configured group that never snapped and has NotSnap settings gets an
                /// "Incomplete" line carrying its bonus or penalty.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    if (Result.course.ComplexScoringConfig.SnapSettings.BonusPenaltyRange != null && Result.course.ComplexScoringConfig.SnapSettings.BonusPenaltyRange.Length != 0)
                    {
                        bonusPenaltyRangeComponent.AddRangeResultLines(Result, Result.course.ComplexScoringConfig.SnapSettings.BonusPenaltyRange, snapResultComponent.NumberSnaps, "Number " + Result.course.ComplexScoringConfig.SnapSettings.SnapWord);
                    }
                    foreach (string groupName in groupNameToGroup.Keys)
                    {
                        if (!snapResultComponent.GroupSnapped(groupName) && groupNameToGroup[groupName].NotSnap != null)
                        {
                            // The line has no punch, so DescriptionForNoPunch supplies the group
                            // name as its description.
                            ResultLine line = new ResultLine(Result, null);
                            line.DescriptionForNoPunch = groupName;
                            line.AddNote("Incomplete");
                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, null, groupNameToGroup[groupName].NotSnap.BonusPenaltyTimeOrPoints, null);
                            Result.AddLine(line);
                        }
                    }
                }


                /// <summary>
                /// Columns are the snap count, then one flag per group, then one bonus per group.
                /// Using two loops keeps all flags before all bonuses; flags here are a lower-case
                /// "true" or blank.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> results = new List<ExportColumn>(base.ExportColumns);
                        results.Add(new ExportColumnInt(Result.entryConcrete, snapResultComponent.NumberSnaps, "Number " + Result.course.ComplexScoringConfig.SnapSettings.SnapWord));
                        foreach (String key in groupNameToGroup.Keys)
                        {
                            results.Add(new ExportColumnString(Result.entryConcrete, snapResultComponent.GroupBonus(key) != null ? "true" : String.Empty, key));
                        }
                        foreach (String key in groupNameToGroup.Keys)
                        {
                            results.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, snapResultComponent.GroupBonus(key), key + " Bonus"));
                        }
                        return results.ToArray();
                    }
                }
            }
            /// <summary>
            /// Pairs punches at sector controls: an unmatched punch waits in pendingSnaps until a
            /// punch in a different sector arrives, and the time between the two is scored as a
            /// snap for the pair's combined name.
            /// </summary>
            private class SnapSectorResultProcessor : ResultProcessorBaseNew
            {
                private SnapResultComponent snapResultComponent;
                /// <summary>
                /// Punches still waiting for a partner in another sector, oldest first.
                /// </summary>
                private List<TeamPunch> pendingSnaps;

                public SnapSectorResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.SnapSectorSettings != null;
                    }
                }
                public override void InitaliseStorage()
                {
                    // The component is given no SnapWord; the notes below take the word from
                    // SnapSectorSettings instead.
                    snapResultComponent = new SnapResultComponent(null);
                    pendingSnaps = new List<TeamPunch>();
                }
                /// <summary>
                /// This processor never makes a punch invalid.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.SnapSectorControl != null)
                        {
                            TeamPunch repeatablePunch = null;
                            // The oldest waiting punch from a different sector is taken, and
                            // waiting punches from the same sector stay. For example, punches in
                            // sectors A, A, B leave both A punches waiting until B arrives, and B
                            // then pairs with the first A.
                            foreach (TeamPunch pendingSnap in pendingSnaps)
                            {
                                if (pendingSnap.Control.ComplexScoringConfig.SnapSectorControl.Sector != punch.Control.ComplexScoringConfig.SnapSectorControl.Sector)
                                {
                                    repeatablePunch = pendingSnap;
                                    break;
                                }
                            }
                            if (repeatablePunch == null) // didn't find one, so this is a start of a snap and we'll wait for the next to check 
                            {
                                pendingSnaps.Add(punch);
                                return;
                            }
                            pendingSnaps.Remove(repeatablePunch); // found one so can remove it, will use it in the following logic
                            // The name joins the waiting control's Name and then the current one's
                            // with " - ", so A followed by B and B followed by A produce different
                            // group names.
                            string groupName = MakeGroupName(new ComplexScoringConfig.SnapSectorControl[] { repeatablePunch.Control.ComplexScoringConfig.SnapSectorControl, punch.Control.ComplexScoringConfig.SnapSectorControl });
                            // The elapsed time runs from the waiting punch's MinPunchTime to the
                            // current punch's MaxPunchTime; for example, 10:00:00 and 10:00:45
                            // give 0:45.
                            TimeSpan? snapTime = MinPunchTime(repeatablePunch);
                            TimeSpan? firstTime = MaxPunchTime(punch);
                            bool bonusOwned = false;
                            // When either time is missing, nothing is scored and bonusOwned stays
                            // false, so the note reports "not in time".
                            if (snapTime.HasValue && firstTime.HasValue)
                            {
                                TimeSpan result = firstTime.Value - snapTime.Value;
                                line.AddNote(Result.course.Event.CombinedEvent.FormatTimespanElapsed(result));
                                bonusOwned = snapResultComponent.Snap(Result, line, groupName, Result.course.ComplexScoringConfig.SnapSectorSettings.SnapGroupBand, result, null);
                            }
                            StringBuilder builder = new StringBuilder();
                            builder.Append(Result.course.ComplexScoringConfig.SnapSectorSettings.SnapWord);
                            builder.Append(" ");
                            builder.Append(groupName);
                            if (!bonusOwned)
                            {
                                builder.Append(" not in time");
                            }
                            // The note reads the SnapWord, a space and the group name, with " not
                            // in time" added when Snap gave nothing.
                            line.AddNote(builder.ToString());
                        }
                    }
                }
                private string MakeGroupName(ComplexScoringConfig.SnapSectorControl[] snapControls)
                {
                    return CommonFunctions.GenericJoin(" - ", snapControls, snapControl => snapControl.Name);
                }
            }
            /// <summary>
            /// Tracks items that cards collect at collect controls and drop at delivery controls.
            /// Each delivery is logged with the time range of the cards that carried the item. A
            /// configured group scores through the snap component when its items are exactly the
            /// most recent deliveries, timed from the earliest to the latest delivery time.
            /// </summary>
            private class CoordinatedItemDeliveryProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Each item name is accepted at most once per result; a second collection of it is
                /// invalid.
                /// </summary>
                private List<string> itemsPreviouslyPickedUp;
                /// <summary>
                /// Each card carries at most one item name, or null when empty-handed.
                /// </summary>
                private Dictionary<CardNumber, string> carryingItems;
                private SnapResultComponent snapResultComponent;
                /// <summary>
                /// An ordered log of every delivery over the whole result; group matching looks
                /// only at its tail.
                /// </summary>
                private List<Delivery> deliveries;


                public CoordinatedItemDeliveryProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.CoordinatedItemDeliverySettings != null;
                    }
                }
                public override void InitaliseStorage()
                {
                    itemsPreviouslyPickedUp = new List<string>();
                    carryingItems = new Dictionary<CardNumber,string>();
                    deliveries = new List<Delivery>();
                    snapResultComponent = new SnapResultComponent(Result.course.ComplexScoringConfig.CoordinatedItemDeliverySettings.SnapWord);
                    // Every card starts empty, so lookups by card never miss for cards in
                    // Result.cardNumbers.
                    foreach (CardNumber cardNumber in Result.cardNumbers)
                    {
                        carryingItems.Add(cardNumber, null);
                    }
                }
                /// <summary>
                /// A collect punch is invalid if its item was collected before or if any punching
                /// card already carries something. Each carrying card adds its own note, so several
                /// notes can appear together.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;

                    if (punch.Control.ComplexScoringConfig.CoordinatedItemCollectControl != null)
                    {
                        if (itemsPreviouslyPickedUp.Contains(punch.Control.ComplexScoringConfig.CoordinatedItemCollectControl.ItemName))
                        {
                            line.AddNote("Previously collected");
                            invalid = true;
                        }
                        foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                        {
                            if (!String.IsNullOrEmpty(carryingItems[cardNumber]))
                            {
                                line.AddNote("Already carrying");
                                invalid = true;
                            }
                        }

                    }
                    return invalid;
                }
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.CoordinatedItemCollectControl != null)
                        {
                            // Every card on the punch is given the same item.
                            itemsPreviouslyPickedUp.Add(punch.Control.ComplexScoringConfig.CoordinatedItemCollectControl.ItemName);
                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                carryingItems[cardNumber] = punch.Control.ComplexScoringConfig.CoordinatedItemCollectControl.ItemName;
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.CoordinatedItemDeliveryControl != null)
                        {
                            // Per carried item, the earliest and latest times at which the cards
                            // carrying it punched the delivery; every carrying card is emptied
                            // even when it has no time.
                            Dictionary<string, TimeSpan> minTimes = new Dictionary<string, TimeSpan>();
                            Dictionary<string, TimeSpan> maxTimes = new Dictionary<string, TimeSpan>();
                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                if (!String.IsNullOrEmpty(carryingItems[cardNumber]))
                                {
                                    if (!minTimes.ContainsKey(carryingItems[cardNumber]))
                                    {
                                        // The MaxValue and MinValue seeds are replaced by the
                                        // first real time; an item with no card times keeps them.
                                        minTimes.Add(carryingItems[cardNumber], TimeSpan.MaxValue);
                                        maxTimes.Add(carryingItems[cardNumber], TimeSpan.MinValue);
                                    }
                                    TimeSpan? punchTime = punch.PunchTimeForCard(cardNumber);
                                    if (punchTime.HasValue)
                                    {
                                        minTimes[carryingItems[cardNumber]] = TimeFunctions.MinTime(new TimeSpan[] { minTimes[carryingItems[cardNumber]], punchTime.Value });
                                        maxTimes[carryingItems[cardNumber]]  = TimeFunctions.MaxTime(new TimeSpan[] { maxTimes[carryingItems[cardNumber]], punchTime.Value });
                                    }
                                    carryingItems[cardNumber] = null;
                                }
                            }
                            // Returning here means a delivery that carries nothing adds nothing to
                            // the log.
                            if (minTimes.Count == 0) // none of the cards were carrying
                            {
                                line.AddNote("Nothing to deliver");
                                return;
                            }
                            foreach (String item in minTimes.Keys)
                            {
                                // After each item is appended, every group is checked again, so a
                                // delivery of several items can complete more than one group along
                                // the way.
                                deliveries.Add(new Delivery(item, minTimes[item], maxTimes[item]));
                                foreach (ComplexScoringConfig.CoordinatedItemDeliverySettingsGroup setting in Result.course.ComplexScoringConfig.CoordinatedItemDeliverySettings.Group)
                                {
                                    if (deliveries.Count >= setting.Item.Length)
                                    {
                                        List<String> needToFind = new List<string>(setting.Item);
                                        TimeSpan minTime = TimeSpan.MaxValue;
                                        TimeSpan maxTime = TimeSpan.MinValue;
                                        // This walks back over the last Item.Length deliveries and
                                        // stops at any item the group does not still need,
                                        // including a repeat. An empty needToFind means those
                                        // deliveries are exactly the group's items in any order:
                                        // for group {X, Y}, deliveries Z, Y, X match, while X, Z
                                        // do not.
                                        for (int i = deliveries.Count - 1; i >= deliveries.Count - setting.Item.Length; i--)
                                        {
                                            if (!needToFind.Contains(deliveries[i].Item))
                                            {
                                                break;
                                            }
                                            needToFind.Remove(deliveries[i].Item);
                                            minTime = TimeFunctions.MinTime(new TimeSpan[] { minTime, deliveries[i].MinTime });
                                            maxTime = TimeFunctions.MaxTime(new TimeSpan[] { maxTime, deliveries[i].MaxTime });
                                        }
                                        if (needToFind.Count == 0)
                                        {
                                            // If every matched delivery had no card times, minTime
                                            // stays MaxValue and maxTime MinValue, so the spread
                                            // becomes MinValue and the check below skips the snap.
                                            TimeSpan result = maxTime >= minTime ? maxTime - minTime : TimeSpan.MinValue;
                                            if (result >= TimeSpan.Zero)
                                            {
                                                // The group name joins the configured items with
                                                // "_", for example "X_Y"; whether Snap awarded
                                                // anything is not used here.
                                                snapResultComponent.Snap(Result, line, String.Join("_", setting.Item), setting.SnapGroupBand, result, null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Holds one delivered item with the earliest and latest punch times of the cards
                /// that carried it; its values cannot change after construction.
                /// </summary>
                private class Delivery
                {
                    private string item;
                    private TimeSpan minTime;
                    private TimeSpan maxTime;

                    public Delivery(String item, TimeSpan minTime, TimeSpan maxTime)
                    {
                        this.item = item;
                        this.minTime = minTime;
                        this.maxTime = maxTime;
                    }

                    public string Item
                    {
                        get { return item; }
                    }

                    public TimeSpan MinTime
                    {
                        get { return minTime; }
                    }

                    public TimeSpan MaxTime
                    {
                        get { return maxTime; }
                    }
                }
            }
            private partial class DealResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// punchesPerGroup gets one list per distinct DealControl group name found on the
                /// course's OnlyVariant controls.
                /// </summary>
                private VisitedBeforeComponent visitedBeforeComponent = new VisitedBeforeComponent();
                private Dictionary<String, List<DealPunch>> punchesPerGroup = new Dictionary<String, List<DealPunch>>();
                private List<Decimal> listDealValues = new List<Decimal>();
                /// <summary>
                /// State is built only when deal settings exist. The ContainsKey check lets several
                /// controls share a group without Dictionary.Add throwing on the duplicate name.
                /// </summary>
                public DealResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    if (ProcessorApplies)
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.DealControl != null && !punchesPerGroup.ContainsKey(control.ComplexScoringConfig.DealControl.GroupName))
                            {
                                punchesPerGroup.Add(control.ComplexScoringConfig.DealControl.GroupName, new List<DealPunch>());
                            }
                        }
                    }
                }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.DealSettings != null; }
                }
            }
        }
    }
}
