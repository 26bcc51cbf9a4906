/*
 * Scores a poker-style course in which competitors punching together each hold one playing card,
 * and the cards held when each timed phase ends are scored as a hand. ProcessPunch updates shared
 * state one split at a time: which competitors are cards, each competitor's current card, pending
 * wildcard dips, deck point visit counts and a partly built bet. CheckForPhaseChange scores each
 * ended phase through an adjustment split. For each phase it checks for repeats against earlier
 * phases, applies hand bonuses and settles that phase's bet. AfterAllPunches runs it with the
 * largest possible time and then judges the ascending-hands bonus from the saved phase hands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// Implements special processing for Poker scoring
            /// </summary>
            private partial class PokerResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// A control's config can carry several poker roles. Each role present is handled
                /// in turn: initial card, reset, deck point, wildcard and then bet. Every outcome,
                /// including each rejection, is explained by a note on the split.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // Any punch at a control that is not a wildcard drops each punching
                    // competitor's pending first wildcard dip. This happens even for invalid
                    // splits, so the two halves of a wildcard must be consecutive punches for that
                    // competitor.
                    if (split.CourseControl.ComplexScoringConfig.PokerWildcardControl == null)
                    {
                        foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                            firstWildcardDips[punchComp] = null;
                    }

                    // An invalid split still clears pending wildcards above, but it changes no
                    // other state and adds no notes.
                    if (!split.Invalid)
                    {
                        // This is an initial card dip: pick up a card
                        if (split.CourseControl.ComplexScoringConfig.PokerInitialCardControl != null)
                        {
                            // Competitors are checked one by one against shared state. When
                            // several punch the same initial card together, the first one takes it
                            // and the rest are told it was used before.
                            foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                            {
                                // At most five competitors can become cards. A competitor who is
                                // already a card passes this test even when five are listed, so
                                // only newcomers are refused here.
                                if (compsWhoAreCards.Contains(punchComp) == false && compsWhoAreCards.Count >= 5)
                                    split.AddNote("Not a card");
                                else if (initialCardsUsed.Contains(split.CourseControl.ComplexScoringConfig.PokerInitialCardControl.PlayingCard))
                                    split.AddNote(split.CourseControl.ComplexScoringConfig.PokerInitialCardControl.PlayingCard.Label + " used before");
                                else if (currentCards[punchComp] != null)
                                    split.AddNote("Already got a card");
                                else
                                {
                                    // Each initial card can be claimed once; it can be claimed
                                    // again only after a full reset clears initialCardsUsed.
                                    initialCardsUsed.Add(split.CourseControl.ComplexScoringConfig.PokerInitialCardControl.PlayingCard);
                                    // The cap test above only lets a newcomer through while fewer
                                    // than five competitors are cards, so the list never grows
                                    // past five.
                                    if (compsWhoAreCards.Contains(punchComp) == false)
                                        compsWhoAreCards.Add(punchComp);
                                    currentCards[punchComp] = split.CourseControl.ComplexScoringConfig.PokerInitialCardControl.PlayingCard;
                                    split.AddNote(split.CourseControl.ComplexScoringConfig.PokerInitialCardControl.PlayingCard.Label);
                                }
                            }
                        }
                        // This is a reset: it only happens if every card dipped it
                        if (split.CourseControl.ComplexScoringConfig.PokerResetControl != null)
                        {
                            // A reset needs every competitor who is a card to be among this
                            // split's punchers. Extra punchers who are not cards do not block it.
                            // If no one is a card yet, the count stays zero and the reset goes
                            // ahead.
                            int missingComps = 0;
                            // Punchers are matched with ==; for example, with four cards and only
                            // three of them in this punch, missingComps is 1 and nothing is
                            // cleared.
                            foreach (PunchCompetitor comp in compsWhoAreCards)
                            {
                                // Count the cards that did not dip the reset
                                if (Array.Find<PunchCompetitor>(split.PunchCompetitors, compPunch => (compPunch == comp)) == null)
                                    missingComps++;
                            }

                            if (missingComps > 0)
                                split.AddNote(missingComps.ToString() + " not dipped - no reset");
                            else
                            {
                                // Clearing initialCardsUsed together with the current hand lets
                                // the same initial cards be picked up again. The list of
                                // competitors who are cards is left as it is here.
                                ClearCurrentHand();
                                initialCardsUsed.Clear();
                            }
                        }
                        // This is a card change - only useful if it's in a phase
                        if (split.CourseControl.ComplexScoringConfig.PokerDeckPointControl != null)
                        {
                            // The open test applies to the whole split. A missing punch time, or
                            // one earlier than Phase1Start, closes the deck point for everyone in
                            // it, while a punch exactly at Phase1Start passes. currentPhasePtr
                            // indexes this control's Items, one entry per phase. Once the pointer
                            // reaches Items.Length, for example after the last phase has been
                            // scored, punches get "Unknown phase!".
                            if (split.PunchTime().HasValue == false ||
                                split.PunchTime().Value < Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.Phase1Start)
                                split.AddNote("Closed");
                            else if (split.CourseControl.ComplexScoringConfig.PokerDeckPointControl.Items.Length <= currentPhasePtr)
                                split.AddNote("Unknown phase!");
                            else
                            {
                                foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                                {
                                    // The control-wide limit compares DeckPointVisitsPerPhase with
                                    // the number of distinct competitors recorded at this control
                                    // in this phase, not with the sum of their visits. For
                                    // example, with a limit of 2, once two competitors have
                                    // visited, a third is refused however often the first two
                                    // came.
                                    if (compsWhoAreCards.Contains(punchComp) == false)
                                        split.AddNote("Not a card");
                                    else if (deckPointVisitsPhase[split.CourseControl].Count >= Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.DeckPointVisitsPerPhase)
                                    {
                                        // Only the wording changes between a limit of one and a
                                        // larger limit.
                                        if (Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.DeckPointVisitsPerPhase > 1)
                                            split.AddNote("Already had " + Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.DeckPointVisitsPerPhase.ToString() + " visits");
                                        else
                                            split.AddNote("Already visited");
                                    }
                                    else if (deckPointVisitsPhase[split.CourseControl].ContainsKey(punchComp) && deckPointVisitsPhase[split.CourseControl][punchComp] >= Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.DeckPointVisitsPerPhasePerComp)
                                    {
                                        // Reached when this competitor's own count at this control
                                        // already meets DeckPointVisitsPerPhasePerComp. For
                                        // example, with a limit of 1, their second punch here in
                                        // the same phase lands here.
                                        if (Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.DeckPointVisitsPerPhasePerComp > 1)
                                            split.AddNote("Already had " + Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.DeckPointVisitsPerPhasePerComp.ToString() + " visits");
                                        else
                                            split.AddNote("Already visited");
                                    }
                                    else
                                    {
                                        // Increment this comp's visits
                                        if (deckPointVisitsPhase[split.CourseControl].ContainsKey(punchComp) == false)
                                            deckPointVisitsPhase[split.CourseControl].Add(punchComp, 0);
                                        // The visit is counted before the phase item is read, so
                                        // it is used up even when the item turns out to be Closed
                                        // or there is no card to alter. The inner dictionary for
                                        // this control is read with the indexer, so it must
                                        // already exist. Its counts are cleared each time a phase
                                        // is scored.
                                        deckPointVisitsPhase[split.CourseControl][punchComp]++;

                                        // The item at currentPhasePtr decides what a visit does in
                                        // the current phase, so one deck point can give different
                                        // results in different phases.
                                        if (split.CourseControl.ComplexScoringConfig.PokerDeckPointControl.Items[currentPhasePtr] is ComplexScoringConfig.PokerDeckPointControlClosed)
                                            split.AddNote("Closed");
                                        else if (split.CourseControl.ComplexScoringConfig.PokerDeckPointControl.Items[currentPhasePtr] is ComplexScoringConfig.PlayingCard)
                                        {
                                            ComplexScoringConfig.PlayingCard pc = split.CourseControl.ComplexScoringConfig.PokerDeckPointControl.Items[currentPhasePtr] as ComplexScoringConfig.PlayingCard;
                                            // A PlayingCard item replaces the current card
                                            // outright, so no earlier card is needed.
                                            currentCards[punchComp] = pc;
                                            split.AddNote(pc.Label);
                                        }
                                        else if (split.CourseControl.ComplexScoringConfig.PokerDeckPointControl.Items[currentPhasePtr] is ComplexScoringConfig.PokerDeckPointControlAlterCard)
                                        {
                                            // Altering needs an existing card; when there is none,
                                            // the visit has still been counted.
                                            if (currentCards[punchComp] == null)
                                                split.AddNote("No current card!");
                                            else
                                            {
                                                // Suit and rank are handled as their enum integer
                                                // values so that AlterCard can shift them and wrap
                                                // them around.
                                                int suit = (int)currentCards[punchComp].Suit;
                                                int rank = (int)currentCards[punchComp].Rank;
                                                ComplexScoringConfig.PokerDeckPointControlAlterCard dpcAlter = split.CourseControl.ComplexScoringConfig.PokerDeckPointControl.Items[currentPhasePtr] as ComplexScoringConfig.PokerDeckPointControlAlterCard;
                                                // Either change may be absent, in which case that
                                                // half of the card keeps its value. Each change that
                                                // is applied adds its own note before the new card's
                                                // label.
                                                if (dpcAlter.SuitIncrease != null)
                                                    suit = AlterCard(split, true, suit, dpcAlter.SuitIncrease.Value);
                                                if (dpcAlter.RankIncrease != null)
                                                    rank = AlterCard(split, false, rank, dpcAlter.RankIncrease.Value);
                                                // A new card object is built instead of changing the
                                                // held one, so the previous object stays as it was
                                                // wherever else it is referenced, such as in
                                                // lastHand.
                                                ComplexScoringConfig.PlayingCard pc = new ComplexScoringConfig.PlayingCard();
                                                pc.Suit = (ComplexScoringConfig.PlayingCardSuit)suit;
                                                pc.Rank = (ComplexScoringConfig.PlayingCardRank)rank;
                                                currentCards[punchComp] = pc;
                                                split.AddNote(pc.Label);
                                            }
                                        }
                                        else
                                            split.AddNote("Unknown Deck Point type!");
                                    }
                                }
                            }
                        }
                        // This is a wildcard - cannot be processed until second dip because it can apply to either suit or rank
                        if (split.CourseControl.ComplexScoringConfig.PokerWildcardControl != null)
                        {
                            // Each competitor keeps at most one pending wildcard dip. The first
                            // dip is stored, and a later dip of the other kind completes the card.
                            foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                            {
                                if (compsWhoAreCards.Contains(punchComp) == false)
                                    split.AddNote("Not a card");
                                else if (firstWildcardDips[punchComp] == null)
                                    firstWildcardDips[punchComp] = split.CourseControl.ComplexScoringConfig.PokerWildcardControl;
                                else
                                {
                                    // The stored first dip supplies one of suit or rank; the cast
                                    // that does not match its Item type yields null.
                                    ComplexScoringConfig.PokerWildcardControlSuit suit = firstWildcardDips[punchComp].Item as ComplexScoringConfig.PokerWildcardControlSuit;
                                    ComplexScoringConfig.PokerWildcardControlRank rank = firstWildcardDips[punchComp].Item as ComplexScoringConfig.PokerWildcardControlRank;

                                    // A second dip of the same kind is refused, and the first dip
                                    // stays pending, so a later dip of the other kind can still
                                    // finish the card.
                                    if (suit != null && split.CourseControl.ComplexScoringConfig.PokerWildcardControl.Item is ComplexScoringConfig.PokerWildcardControlSuit)
                                        split.AddNote("Already dipped suit");
                                    else if (rank != null && split.CourseControl.ComplexScoringConfig.PokerWildcardControl.Item is ComplexScoringConfig.PokerWildcardControlRank)
                                        split.AddNote("Already dipped rank");
                                    else
                                    {
                                        // Whichever half the first dip lacked is taken from this
                                        // dip. For example, a suit wildcard followed by a rank
                                        // wildcard gives a card with that suit and that rank.
                                        if (suit == null)
                                            suit = split.CourseControl.ComplexScoringConfig.PokerWildcardControl.Item as ComplexScoringConfig.PokerWildcardControlSuit;

                                        if (rank == null)
                                            rank = split.CourseControl.ComplexScoringConfig.PokerWildcardControl.Item as ComplexScoringConfig.PokerWildcardControlRank;

                                        // The card built from the two halves replaces whatever the
                                        // competitor held, including an initial or deck point
                                        // card.
                                        ComplexScoringConfig.PlayingCard pc = new ComplexScoringConfig.PlayingCard();
                                        pc.Suit = suit.Value;
                                        pc.Rank = rank.Value;

                                        currentCards[punchComp] = pc;
                                        split.AddNote(pc.Label);
                                        // Clearing the pending dip means the competitor's next
                                        // wildcard punch starts a new pair.
                                        firstWildcardDips[punchComp] = null;
                                    }
                                }
                            }
                        }
                        // This is a bet
                        if (split.CourseControl.ComplexScoringConfig.PokerBetControl != null)
                        {
                            // A closed bet ends ProcessPunch. Because bets are the last role
                            // handled, no other role of this split is skipped by the return.
                            if (split.PunchTime().HasValue == false ||
                                split.PunchTime().Value < Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.Phase1Start)
                            {
                                split.AddNote("Closed");
                                return;
                            }

                            // Remove any prior placements of the same type for this comp
                            foreach (ComplexScoringConfig.PokerBetControl betControl in betDips.ToArray())
                            {
                                // betDips is one list for the whole result, not one per
                                // competitor. Any stored dip with the same Item type is removed
                                // and noted as "Changed". The loop walks a copy, so removing from
                                // betDips inside it is allowed.
                                if (betControl.Item.GetType() == split.CourseControl.ComplexScoringConfig.PokerBetControl.Item.GetType())
                                {
                                    split.AddNote("Changed");
                                    betDips.Remove(betControl);
                                }
                            }

                            // Because of the replacement above, the list never holds two entries
                            // of the same Item type. Reaching three entries therefore means three
                            // different kinds, and the loop below picks out the stake, the phase
                            // and the hand.
                            betDips.Add(split.CourseControl.ComplexScoringConfig.PokerBetControl);
                            // Wait 'til we got them all
                            if (betDips.Count == 3)
                            {
                                // Verify that all bets are different
                                ComplexScoringConfig.PokerBetControlStake stake = null;
                                ComplexScoringConfig.PokerBetControlPhase phase = null;
                                ComplexScoringConfig.PokerBetControlHand hand = null;

                                foreach (ComplexScoringConfig.PokerBetControl betControl in betDips)
                                {
                                    // Each entry's Item type decides which of the three variables
                                    // it fills.
                                    if (betControl.Item is ComplexScoringConfig.PokerBetControlStake)
                                        stake = betControl.Item as ComplexScoringConfig.PokerBetControlStake;
                                    if (betControl.Item is ComplexScoringConfig.PokerBetControlPhase)
                                        phase = betControl.Item as ComplexScoringConfig.PokerBetControlPhase;
                                    if (betControl.Item is ComplexScoringConfig.PokerBetControlHand)
                                        hand = betControl.Item as ComplexScoringConfig.PokerBetControlHand;
                                }

                                // Phase values start at 1 while betsPerPhase is indexed from 0, so
                                // a bet on Phase 2 goes in betsPerPhase[1]. currentPhase is the
                                // phase now running; for example, a currentPhasePtr of 0 gives
                                // Phase 1. It is stored as the phase the bet was placed in, which
                                // later selects the BetWon payout.
                                int phasePtr = phase.Value - 1;
                                int currentPhase = currentPhasePtr + 1;

                                // A new bet on a phase that already has one replaces it, and the
                                // note records the cancellation.
                                if (betsPerPhase[phasePtr] != null)
                                    split.AddNote("Previous bet for Phase " + phase.Value.ToString() + " cancelled");

                                StringBuilder phaseNotes = new StringBuilder();

                                // For a stake of 3 on Phase 2 placed during Phase 1, the note
                                // reads "Bet placed in Phase 1 - Staked 3 on ", then the hand
                                // name, then " in Phase 2".
                                phaseNotes.Append("Bet placed in Phase ");
                                phaseNotes.Append(currentPhase);
                                phaseNotes.Append(" - Staked ");
                                phaseNotes.Append(stake.Value);
                                phaseNotes.Append(" on ");
                                phaseNotes.Append(HandTypeToString(hand.Value));
                                phaseNotes.Append(" in Phase ");
                                phaseNotes.Append(phase.Value);
                                split.AddNote(phaseNotes.ToString());

                                betsPerPhase[phasePtr] = new Bet(stake.Value, hand.Value, currentPhase);

                                // Clearing betDips makes the next bet need all three dips again.
                                betDips.Clear();
                            }
                        }
                    }
                }

                /// <summary>
                /// Increase/Decrease the suit/rank by the specified amount
                /// Adds notes to indicate what has occurred
                /// </summary>
                private int AlterCard(SplitWorking split, bool isSuit, int currentValue, int increase)
                {
                    // Builds a note such as "Rank up by 2" or "Suit down by 1". An increase of 0
                    // is reported as "down by 0".
                    StringBuilder notes = new StringBuilder();
                    if (isSuit)
                        notes.Append("Suit");
                    else
                        notes.Append("Rank");
                    if (increase > 0)
                        notes.Append(" up");
                    else
                        notes.Append(" down");
                    notes.Append(" by ");
                    notes.Append(System.Math.Abs(increase));

                    split.AddNote(notes.ToString());

                    currentValue += increase;

                    // The valid range runs from 0 to max - 1, with max taken from numSuits or
                    // numRanks.
                    int max = isSuit ? numSuits : numRanks;

                    // Wrap the value around into the valid range
                    if (currentValue < 0)
                        currentValue += max;

                    // Only one wrap is applied in each direction, so the result comes back into
                    // range when the change is no larger than max in size. For example, if max
                    // were 13, a rank of 12 raised by 2 becomes 14 and then 1. A value of 0
                    // lowered by 1 becomes max - 1.
                    if (currentValue > max - 1)
                        currentValue -= max;

                    return currentValue;
                }

                private string HandTypeToString(ComplexScoringConfig.PokerHandType handType)
                {
                    // The enum name is passed through CommonFunctions.FormatEnumName, and then any
                    // " OfA " in that text is replaced by " of a ".
                    return CommonFunctions.FormatEnumName(handType.ToString()).Replace(" OfA "," of a ");
                }

                /// <summary>
                /// Applies a bonus (or penalty) for the current hand
                /// </summary>
                private void ApplyHandBonus(SplitWorking split, ComplexScoringConfig.PokerHandType handType, ComplexScoringConfig.PokerHandBonus[] handBonuses)
                {
                    // Every entry whose Type matches is applied, so two entries for the same hand
                    // type both count. A hand type with no entry gets nothing.
                    foreach (ComplexScoringConfig.PokerHandBonus handBonus in handBonuses)
                    {
                        if (handBonus.Type == handType)
                        {
                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, handBonus.BonusPenaltyTimeOrPoints);
                        }
                    }
                }

                /// <summary>
                /// Calls the base processing first, then scores the phases, then judges the
                /// ascending bonus. The bonus reads phaseHands, so it must come after phase
                /// scoring. With TimeSpan.MaxValue as the bound, phase 1 is started if it has not
                /// been, and each phase whose PhaseEnd is earlier than that bound is scored.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {                                        
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    // Apply all previous phases: later phases don't happen because they haven't started yet
                    CheckForPhaseChange(TimeSpan.MaxValue, createSplitForAdjustment);

                    // Has the competitor earnt their ascending hands bonus?
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.AscendingHandsBonus != null)
                    {
                        // phaseHands is walked in phase order. A failed phase, a phase with no
                        // hand type, or a hand type lower than the one before stops the bonus.
                        // Equal neighbours pass this test, but phase scoring marks a hand
                        // unsuccessful when it repeats the previous phase's successful hand type,
                        // so in effect each phase must be higher than the last.
                        bool ascendingHands = true;
                        for (int phaseCount = 0; phaseCount < phaseHands.Length; phaseCount++)
                        {
                            // Every phase needs a successful hand, each at least as high as the one before
                            if ((phaseHands[phaseCount].Success == false) ||
                                (phaseHands[phaseCount].HandType.HasValue == false) ||
                                ((phaseCount > 0) &&
                                    phaseHands[phaseCount].HandType.Value < phaseHands[phaseCount - 1].HandType.Value))
                            {
                                ascendingHands = false;
                                break;
                            }
                        }

                        if (ascendingHands)
                        {
                            // The bonus gets its own adjustment split labelled with the bonus
                            // description. The value returned by ProcessPunch is kept in
                            // ascendingHandsBonus.
                            createSplitForAdjustment(Result, Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.AscendingHandsBonus.Description, false, split =>
                                    {
                                        ascendingHandsBonus = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.AscendingHandsBonus.BonusPenaltyTimeOrPoints);
                                    });
                        }
                    }
                }

                /// <summary>
                /// When the current time is checkAt, determine what the highest phase they've reached is and also adjust for any bets won/lost
                /// If we're after a phase then calculate that phase's result
                /// </summary>
                private void CheckForPhaseChange(TimeSpan checkAt, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    // Check whether Phase 1 has started
                    if (currentPhasePtr < 0 &&
                        Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.Phase1Start < checkAt)
                    {
                        // Set up the array with their starting cards
                        UpdateLastHand();

                        // Start first phase
                        currentPhasePtr = 0;
                    }

                    // Phase 1 starts only once checkAt is strictly after Phase1Start. Starting it
                    // copies the starting cards into lastHand, so the cards-different rule for
                    // phase 1 compares against them.
                    if (currentPhasePtr >= 0)
                    {
                        // Keep moving the phase pointer until they're behind
                        for (int phaseCount = currentPhasePtr; phaseCount < Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerPhase.Length; phaseCount++)
                        {
                            // Each phase whose PhaseEnd is before checkAt gets an adjustment
                            // split. The loop counter only selects the end time being tested. The
                            // callback scores the phase at currentPhasePtr and then advances that
                            // pointer, and later checks resume from the advanced pointer.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerPhase[phaseCount].PhaseEnd < checkAt)
                            {
                                // The label comes from currentPhasePtr at the moment of the call;
                                // for example, a pointer of 0 gives "Phase 1 Hand".
                                createSplitForAdjustment(Result, "Phase " + (currentPhasePtr + 1).ToString() + " Hand", false, split =>
                                {
                                    // success stays false unless every check below passes. The
                                    // hand is saved with this flag whatever the outcome.
                                    bool success = false;

                                    List<ComplexScoringConfig.PlayingCard> cardsSeen = new List<ComplexScoringConfig.PlayingCard>();
                                    List<string> labelsSeen = new List<string>();
                                    // Cards are gathered in Result.PunchCompetitors order, and
                                    // competitors with no card are skipped. A card the list
                                    // already contains is noted as a duplicate and left out, so
                                    // the hand can have fewer cards than there are competitors.
                                    foreach (PunchCompetitor punchComp in Result.PunchCompetitors)
                                    {
                                        if (currentCards[punchComp] != null)
                                        {
                                            if (cardsSeen.Contains(currentCards[punchComp]))
                                                split.AddNote("Duplicate " + currentCards[punchComp].Label);
                                            else
                                            {
                                                cardsSeen.Add(currentCards[punchComp]);
                                                labelsSeen.Add(currentCards[punchComp].Label);
                                            }
                                        }
                                    }
                                    // The labels are joined with no separator into a single note.
                                    split.AddNote(string.Join(string.Empty, labelsSeen.ToArray()));
                                    // Only the de-duplicated cards are evaluated. When no hand
                                    // type results, the phase ends unsuccessful, with no bonus and
                                    // no bet settlement.
                                    Hand hand = Hand.Evaluate(cardsSeen.ToArray());

                                    if (hand.HandType.HasValue)
                                    {
                                        split.AddNote(HandTypeToString(hand.HandType.Value));

                                        // Ensure that enough cards are different from last hand
                                        int numDifferent = 0;
                                        // Positions are compared one to one: UpdateLastHand fills
                                        // lastHand in Result.PunchCompetitors order, so index i
                                        // refers to the same competitor in both. For example, with
                                        // MinCardsDifferentPerPhase of 2 and only one competitor
                                        // holding a different card than at the last snapshot,
                                        // numDifferent is 1 and the hand fails.
                                        for (int cardCount = 0; cardCount < Result.PunchCompetitors.Length; cardCount++)
                                        {
                                            if (lastHand[cardCount] != currentCards[Result.PunchCompetitors[cardCount]])
                                                numDifferent++;
                                        }

                                        if (numDifferent < Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.MinCardsDifferentPerPhase)
                                            split.AddNote("Not " + Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.MinCardsDifferentPerPhase.ToString() + " cards different");
                                        else
                                        {
                                            // Each earlier successful phase with the same hand
                                            // type is checked. Any one of them can make this hand
                                            // invalid, and several notes can be added.
                                            bool handValid = true;
                                            for (int checkPriorCounter = 0; checkPriorCounter < currentPhasePtr; checkPriorCounter++)
                                            {
                                                if (phaseHands[checkPriorCounter].HandType.HasValue &&
                                                    phaseHands[checkPriorCounter].HandType.Value == hand.HandType.Value &&
                                                    phaseHands[checkPriorCounter].Success)
                                                {
                                                    // The phase just before may not repeat the hand type
                                                    // at all.
                                                    if (checkPriorCounter == currentPhasePtr - 1)
                                                    {
                                                        split.AddNote("Same hand as last phase");
                                                        handValid = false;
                                                    }
                                                    else
                                                    {
                                                        // An older phase may be matched only with new cards.
                                                        // For pair-like hands no scoring rank may recur, for
                                                        // a straight at most two ranks may recur, and for
                                                        // flushes no scoring suit may recur. Hand types not
                                                        // listed in the switch have no repeat rule.
                                                        switch (hand.HandType.Value)
                                                        {
                                                            case ComplexScoringConfig.PokerHandType.OnePair:
                                                            case ComplexScoringConfig.PokerHandType.TwoPairs:
                                                            case ComplexScoringConfig.PokerHandType.ThreeOfAKind:
                                                            case ComplexScoringConfig.PokerHandType.FullHouse:
                                                            case ComplexScoringConfig.PokerHandType.FourOfAKind:
                                                                // Each scoring card whose rank appears among the
                                                                // earlier hand's scoring cards adds its own note and
                                                                // makes the hand invalid.
                                                                foreach (ComplexScoringConfig.PlayingCard currentCard in hand.ScoringCards)
                                                                {
                                                                    ComplexScoringConfig.PlayingCard priorCard = Array.Find<ComplexScoringConfig.PlayingCard>(phaseHands[checkPriorCounter].ScoringCards, previousCard => previousCard.Rank == currentCard.Rank);
                                                                    if (priorCard != null)
                                                                    {
                                                                        split.AddNote(currentCard.LabelRank + " scored before in " + HandTypeToString(hand.HandType.Value));
                                                                        handValid = false;
                                                                    }
                                                                }
                                                                break;
                                                            case ComplexScoringConfig.PokerHandType.Straight:
                                                                List<string> previousRanks = new List<string>();
                                                                foreach (ComplexScoringConfig.PlayingCard currentCard in hand.ScoringCards)
                                                                {
                                                                    ComplexScoringConfig.PlayingCard priorCard = Array.Find<ComplexScoringConfig.PlayingCard>(phaseHands[checkPriorCounter].ScoringCards, previousCard => previousCard.Rank == currentCard.Rank);
                                                                    if (priorCard != null)
                                                                        previousRanks.Add(priorCard.LabelRank);
                                                                }

                                                                // For example, sharing three ranks with an earlier
                                                                // straight makes the hand invalid, while sharing two
                                                                // is allowed.
                                                                if (previousRanks.Count > 2)
                                                                {
                                                                    split.AddNote(string.Join(string.Empty, previousRanks.ToArray()) + " scored before in " + HandTypeToString(hand.HandType.Value));
                                                                    handValid = false;
                                                                }
                                                                break;
                                                            case ComplexScoringConfig.PokerHandType.Flush:
                                                            case ComplexScoringConfig.PokerHandType.StraightFlush:
                                                            case ComplexScoringConfig.PokerHandType.RoyalFlush:
                                                                // Suits are compared instead of ranks, because a
                                                                // flush scores on suit.
                                                                foreach (ComplexScoringConfig.PlayingCard currentCard in hand.ScoringCards)
                                                                {
                                                                    ComplexScoringConfig.PlayingCard priorCard = Array.Find<ComplexScoringConfig.PlayingCard>(phaseHands[checkPriorCounter].ScoringCards, previousCard => previousCard.Suit == currentCard.Suit);
                                                                    if (priorCard != null)
                                                                    {
                                                                        split.AddNote(currentCard.LabelSuit + " scored before in " + HandTypeToString(hand.HandType.Value));
                                                                        handValid = false;
                                                                    }
                                                                }
                                                                break;
                                                        }
                                                    }
                                                }
                                            }

                                            // For the last phase only, when
                                            // NoBonusForLastPhaseIfNotFinished is set and the
                                            // split has no finish time, the hand is marked "Not
                                            // finished" and counts as unsuccessful.
                                            if (handValid)
                                            {
                                                // Is this the last phase of play and are they disqualified for not finishing the course?
                                                if (currentPhasePtr + 1 == Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerPhase.Length &&
                                                    Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.NoBonusForLastPhaseIfNotFinished &&
                                                    split.FinishTime.HasValue == false)
                                                {
                                                    split.AddNote("Not finished");
                                                }
                                                else
                                                {
                                                    // We've got so far - let's go for it!
                                                    success = true;
                                                    // Hand bonuses are applied first, and then the bet
                                                    // for this phase is settled.
                                                    if (Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerHandBonus != null)
                                                        ApplyHandBonus(split, hand.HandType.Value, Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerHandBonus);
                                                    // The bet is looked up by the phase being scored,
                                                    // which is the phase it was staked on, not the phase
                                                    // in which it was placed.
                                                    if (betsPerPhase[currentPhasePtr] == null)
                                                        split.AddNote("No bet");
                                                    else
                                                    {
                                                        // A bet is won only when its hand type equals the
                                                        // scored hand type.
                                                        if (betsPerPhase[currentPhasePtr].HandType != hand.HandType || hand.HandType == null)
                                                            split.AddNote("Bet lost");
                                                        else
                                                        {
                                                            split.AddNote("Bet won");
                                                            // We need to find the outrageous fortune for this bet
                                                            if (Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerPhase[currentPhasePtr].BetWon != null)
                                                            {
                                                                // A payout entry must match both the hand and the
                                                                // phase in which the bet was placed, so an early bet
                                                                // and a late bet on the same hand can select
                                                                // different entries. Every matching entry pays.
                                                                foreach (ComplexScoringConfig.PokerPhaseBetWon pokerSettingsPhaseBetWon in Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerPhase[currentPhasePtr].BetWon)
                                                                {
                                                                    if (pokerSettingsPhaseBetWon.Hand == hand.HandType &&
                                                                        pokerSettingsPhaseBetWon.PhaseBetPlacedIn == betsPerPhase[currentPhasePtr].PhaseBetPlacedIn)
                                                                    {
                                                                        // The matching bonus is applied once per unit of
                                                                        // stake. For example, a stake of 3 applies it three
                                                                        // times, and a stake of 0 applies nothing.
                                                                        for (int stake = 1; stake <= betsPerPhase[currentPhasePtr].Stake; stake++)
                                                                        {
                                                                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, pokerSettingsPhaseBetWon.BonusPenaltyTimeOrPoints);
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

                                    // Save outcome of phase 
                                    hand.SetResult(success, split.ResultDetail);
                                    // The hand is saved even when unsuccessful, so the ascending
                                    // check sees every scored phase. Later repeat checks only use
                                    // the successful ones.
                                    phaseHands[currentPhasePtr] = hand;

                                    // Set up for next phase
                                    UpdateLastHand();
                                    // The snapshot just taken becomes the baseline for the next
                                    // phase's cards-different rule. Advancing the pointer moves
                                    // deck points to their next item and bets to the next slot,
                                    // and the cleared visit counts let each deck point be visited
                                    // afresh.
                                    currentPhasePtr++;

                                    // Clear the dictionary to show how many new card visits we can have
                                    foreach (Dictionary<PunchCompetitor, int> ptrVisits in deckPointVisitsPhase.Values)
                                        ptrVisits.Clear();
                                });
                            }
                        }
                    }
                }

                /// <summary>
                /// Replaces the lastHand array with the current cards
                /// </summary>
                private void UpdateLastHand()
                {
                    // Slot i of lastHand holds the card of Result.PunchCompetitors[i], or null if
                    // that competitor has none. The cards-different check depends on this shared
                    // order.
                    for (int cardPtr = 0; cardPtr < Result.PunchCompetitors.Length; cardPtr++)
                    {
                        lastHand[cardPtr] = currentCards[Result.PunchCompetitors[cardPtr]];
                    }
                }
            }
        }
    }
}
