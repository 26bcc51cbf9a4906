/*
 * Scores three complex course formats by handling a competitor's splits one at a time and turning
 * them into notes, bonus times, fail adjustments and export columns. The estimate-delivery
 * processor follows a delivery from its start control through goods and delivery points to its
 * finish. It then pays a bonus that shrinks with the gap between a manual estimate and the actual
 * time, and fails the result at the end if too few deliveries scored. The top-trump processor
 * plays each punched card against the next dealer card in the control's category and keeps one
 * result detail per hand. The poker processor builds per-phase, per-competitor and per-deck-point
 * storage, and checks for a phase change before each punch that has an elapsed time. Each
 * processor keeps its state in fields across calls, and AfterAllPunches and ExportColumns read
 * what ProcessPunch stored.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class EstimateDeliveryResultProcesor : ResultProcessorBase
            {
                /// <summary>
                /// Within one split the start/finish checks run before the goods-point,
                /// delivery-point and priority checks. So a goods, delivery or priority control
                /// sharing a control with a delivery finish is recorded only after that finish has
                /// been scored.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid splits are skipped entirely: they add no notes and change no
                    // delivery or priority state.
                    if (!split.Invalid)
                    {
                        // At least one punch time is required because both branches below read
                        // PunchTime(...).Value.
                        if (split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl != null && split.AnyNonNullPunchTimes)
                        {
                            // A start control opens a delivery. Its goods name becomes current and
                            // the earliest punch at the control becomes the start time, so
                            // starting again replaces any delivery in progress.
                            if (!split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.IsFinish)
                            {
                                // ResetDelivery is called before the new goods name and start time
                                // are set, so it cannot overwrite them.
                                ResetDelivery();
                                currentDelivery = split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName;
                                startTime = split.PunchTime(MinOrMax.Min).Value;
                            }
                            else if (currentDelivery != split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName)
                            {
                                // A finish for goods other than the current delivery is noted and
                                // scores nothing.
                                split.AddNote("Not started");
                            }
                            else if (actual.ContainsKey(split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName))
                            {
                                // The actual-time dictionary doubles as the record of completed
                                // deliveries, so a second finish for the same goods is rejected.
                                // This also keeps the Add calls below from meeting a duplicate
                                // key.
                                split.AddNote("Already delivered");
                            }
                            else
                            {
                                // Both flags must have been set by earlier splits before a finish
                                // can score.
                                if (!gotGoodsPoint || !gotDeliveryPoint)
                                {
                                    split.AddNote("Incomplete");
                                }
                                else
                                {
                                    // The key is the course's estimate prefix followed by the
                                    // goods name. A value that is not ManualValueSeconds becomes
                                    // null through the as cast.
                                    var estimate = Result.Entry.GetManualValue(Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.EstimateManualValuePrefix + split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) as ManualValueSeconds;

                                    if (estimate == null)
                                    {
                                        split.AddNote("No estimate");
                                    }
                                    else
                                    {
                                        // Only deliveries that reach this point are counted, both
                                        // for the delivery-number bonus and for the minimum
                                        // checked in AfterAllPunches.
                                        numDeliveriesMade++;
                                        split.AddNote("Delivery " + numDeliveriesMade.ToString());

                                        // This base bonus is cut by accuracy later. If no delivery
                                        // or synchronisation bonus matches it stays zero, and so
                                        // does the final bonus.
                                        var bonusTimeAccumulate = TimeSpan.Zero;

                                        if (Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.DeliveryBonus != null)
                                        {
                                            // Only the first entry whose DeliveryNumber equals
                                            // this count applies. For example, the second scored
                                            // delivery takes the bonus listed for number 2.
                                            foreach (var deliveryBonus in Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.DeliveryBonus)
                                            {
                                                if (deliveryBonus.DeliveryNumber == numDeliveriesMade)
                                                {
                                                    bonusTimeAccumulate += deliveryBonus.BonusTime;
                                                    break;
                                                }
                                            }
                                        }

                                        if (Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.SynchronisedBonus != null)
                                        {
                                            // The spread runs between the earliest and latest
                                            // punches gathered by UpdateMinMaxPunchTimes at the
                                            // goods and delivery points.
                                            var synchTime = maxPunch - minPunch;

                                            split.AddNote("Synchronised " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, synchTime));
                                            synchronised.Add(split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName, synchTime);

                                            // Bands are taken in configured order and the first
                                            // whose To covers the spread wins, so listing order
                                            // decides between overlapping bands. For example, with
                                            // bands To 30 s then To 60 s, a 45 s spread takes the
                                            // 60 s band.
                                            foreach (var synchronisedBonus in Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.SynchronisedBonus)
                                            {
                                                if (synchronisedBonus.To >= synchTime)
                                                {
                                                    bonusTimeAccumulate += synchronisedBonus.BonusTime;
                                                    break;
                                                }
                                            }
                                        }

                                        // The multiplier is a neutral 1 unless an earlier split
                                        // finished a priority delivery; priorityDeliveryFinish is
                                        // not cleared here.
                                        var priorityDeliveryMultipier = 1.0;
                                        if (priorityDeliveryFinish)
                                        {
                                            split.AddNote("Priority Delivery");
                                            priorityDeliveryMultipier = Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.PriorityDeliveryMultiplier;
                                        }

                                        split.AddNote("Estimate " + estimate.ToString());

                                        // Runs from the earliest punch at the start control to the
                                        // latest punch at this finish.
                                        var deliveryTime = split.PunchTime(MinOrMax.Max).Value - startTime;
                                        split.AddNote("Actual " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, deliveryTime));
                                        this.actual.Add(split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName, deliveryTime);

                                        // Being early or late by the same amount gives the same
                                        // gap.
                                        var abs = GaldaVio.Base.TimeFunctions.Abs(estimate.ValueAsTimeSpan - deliveryTime);
                                        // If no band covers the gap, no bonus detail is created
                                        // and nothing goes into bonus, so that goods' Bonus export
                                        // column stays empty.
                                        foreach (var estimateAccuracy in Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.EstimateAccuracy)
                                        {
                                            if (estimateAccuracy.To >= abs)
                                            {
                                                split.AddNote("Bonus " + estimateAccuracy.PercentageKept.ToString() + "%");
                                                // Worked: 120 s accumulated, 50% kept and a 1.5
                                                // priority multiplier give 120 × 50 × 1.5 / 100 = 90
                                                // s of bonus time.
                                                var bonusTime = TimeSpan.FromSeconds(bonusTimeAccumulate.TotalSeconds * estimateAccuracy.PercentageKept * priorityDeliveryMultipier / 100.0);
                                                var detail = new ResultDetail(split, null);
                                                detail.AddBonusTime(bonusTime);
                                                bonus.Add(split.CourseControl.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName, bonusTime);
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                        }

                        // A goods point counts only for the delivery in progress. The goods point
                        // of other goods is noted and ignored.
                        if (split.CourseControl.ComplexScoringConfig.EstimateDeliveryGoodsPointControl != null)
                        {
                            if (currentDelivery != split.CourseControl.ComplexScoringConfig.EstimateDeliveryGoodsPointControl.GoodsName)
                            {
                                split.AddNote("Not started");
                            }
                            else
                            {
                                gotGoodsPoint = true;
                                UpdateMinMaxPunchTimes(split);
                            }
                        }

                        // Any delivery point is accepted whatever the current goods, but only the
                        // first sets the flag and widens the punch range.
                        if (split.CourseControl.ComplexScoringConfig.EstimateDeliveryDeliveryPointControl != null)
                        {
                            if (gotDeliveryPoint)
                            {
                                split.AddNote("Already delivered");
                            }
                            else
                            {
                                gotDeliveryPoint = true;
                                UpdateMinMaxPunchTimes(split);
                            }
                        }

                        // Priority delivery is a start/finish pair: a finish counts only after a
                        // start, and once set the multiplier applies to every later delivery
                        // finish.
                        if (split.CourseControl.ComplexScoringConfig.EstimateDeliveryPriorityDeliveryControl != null)
                        {
                            if (!split.CourseControl.ComplexScoringConfig.EstimateDeliveryPriorityDeliveryControl.IsFinish)
                            {
                                priorityDeliveryStart = true;
                            }
                            else
                            {
                                if (!priorityDeliveryStart)
                                {
                                    split.AddNote("Not started");
                                }
                                else
                                {
                                    priorityDeliveryFinish = true;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Widens the running earliest/latest range used as the synchronisation spread;
                /// splits without punch times leave it unchanged.
                /// </summary>
                private void UpdateMinMaxPunchTimes(SplitWorking split)
                {
                    if (split.AnyNonNullPunchTimes)
                    {
                        minPunch = TimeFunctions.MinTime(minPunch, split.PunchTime(MinOrMax.Min).Value);
                        maxPunch = TimeFunctions.MaxTime(maxPunch, split.PunchTime(MinOrMax.Max).Value);
                    }
                }

                /// <summary>
                /// Base handling runs first, then the minimum-delivery rule.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    // Worked: with MinDeliveriesForNotFail at 3 and two scored deliveries, an
                    // added "Failed" split noted "Only 2 deliveries" fails the result.
                    if (numDeliveriesMade < Result.CourseVariant.Course.ComplexScoringConfig.EstimateDeliverySettings.MinDeliveriesForNotFail)
                    {
                        createSplitForAdjustment(Result, "Failed", false, (split) =>
                            {
                                split.AddNote("Only " + numDeliveriesMade.ToString() + " deliveries");
                                var detail = new ResultDetail(split, null);
                                detail.Fail();
                            }
                        );
                    }
                }

                /// <summary>
                /// Adds Synch, Actual and Bonus columns for every delivery finish control in course
                /// order. A column is null when that goods produced no value, so the column set
                /// depends only on the course.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (var control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl != null &&
                            control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.IsFinish)
                        {
                            exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, synchronised.ContainsKey(control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) ? new TimeSpan?(synchronised[control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName]) : null, control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName + " Synch", null));
                            exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, actual.ContainsKey(control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) ? new TimeSpan?(actual[control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName]) : null, control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName + " Actual", null));
                            exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, bonus.ContainsKey(control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) ? new TimeSpan?(bonus[control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName]) : null, control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName + " Bonus", null));
                        }
                    }

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            /// Plays each card control's named team card against dealer cards in order, counting
            /// wins and keeping one result detail per hand.
            /// </summary>
            private class TopTrumpResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Turns the running win count into a bonus or penalty when the settings give a
                /// range.
                /// </summary>
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

                /// <summary>
                /// Maps a category name to whether the higher value wins.
                /// </summary>
                private Dictionary<string, bool> highestWins;
                /// <summary>
                /// Holds the team cards still in hand, keyed by name; a card is removed once
                /// played.
                /// </summary>
                private Dictionary<string, TopTrumpCard> entryCardLookup;

                /// <summary>
                /// handsPlayed is both the index of the next dealer card and the count checked
                /// against the number of dealer cards.
                /// </summary>
                private int handsPlayed;
                private int handsWon;

                /// <summary>
                /// Holds one entry per hand in play order, so index i is exported as hand i + 1.
                /// </summary>
                private List<ResultDetailBase> handsBonuses;

                public TopTrumpResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings != null; }
                }

                /// <summary>
                /// Duplicate category or team-card names make Add throw. Rebuilding the lookup
                /// gives each result a full hand.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();

                    highestWins = new Dictionary<string, bool>();
                    foreach (var item in Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.TopTrumpCategory)
                    {
                        highestWins.Add(item.Name, item.HighestWins);
                    }

                    entryCardLookup = new Dictionary<string, TopTrumpCard>();
                    foreach (var item in Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.TeamCards)
                    {
                        entryCardLookup.Add(item.Name, item);
                    }

                    handsPlayed = 0;
                    handsWon = 0;

                    handsBonuses = new List<ResultDetailBase>();
                }

                /// <summary>
                /// This processor never marks a split invalid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.TopTrumpControl != null)
                        {
                            // A missing name covers both a card already played and a name that is
                            // not among the team cards.
                            if (!entryCardLookup.ContainsKey(split.CourseControl.ComplexScoringConfig.TopTrumpControl.CardName))
                            {
                                split.AddNote("Already played card");
                            }
                            else if (handsPlayed >= Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.DealerCards.Length)
                            {
                                // Once every dealer card has been matched, further card controls
                                // score nothing.
                                split.AddNote("Already played all rounds");
                            }
                            else
                            {
                                // score card sets
                                var entryScore = GetScore(entryCardLookup[split.CourseControl.ComplexScoringConfig.TopTrumpControl.CardName], split.CourseControl.ComplexScoringConfig.TopTrumpControl.Category);
                                // Dealer cards are met in array order, indexed by hands already
                                // played.
                                var dealerScore = GetScore(Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.DealerCards[handsPlayed], split.CourseControl.ComplexScoringConfig.TopTrumpControl.Category);
                                var difference = entryScore - dealerScore;

                                // Lowest-wins categories flip the sign so a positive difference
                                // always means a team win; categories absent from highestWins
                                // count as highest-wins. Example: team 4 against dealer 6 in a
                                // lowest-wins category gives -2, flipped to 2, a win.
                                if (highestWins.ContainsKey(split.CourseControl.ComplexScoringConfig.TopTrumpControl.Category) && !highestWins[split.CourseControl.ComplexScoringConfig.TopTrumpControl.Category])
                                {
                                    difference = -difference;
                                }

                                var noteAdd = Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.DealerCards[handsPlayed].Name.ToString() + ": " + entryScore.ToString() + " vs " + dealerScore.ToString() + " - ";

                                ResultDetailBase handBonus = null;

                                // A tie counts as a loss.
                                if (difference <= 0)
                                {
                                    noteAdd += "lose";
                                }
                                else
                                {
                                    noteAdd += "win";
                                    handsWon++;

                                    if (Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.BonusPenaltyRange != null)
                                    {
                                        // The range is read with the running win count, so the
                                        // third win passes 3.
                                        handBonus = bonusPenaltyRangeResultComponent.AddRangeResultToCurrentSplit(split, Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.BonusPenaltyRange, handsWon);
                                    }
                                }

                                split.AddNote(noteAdd);

                                // The hand count advances after scoring, so the dealer card index
                                // and hand number stay together.
                                handsPlayed++;
                                entryCardLookup.Remove(split.CourseControl.ComplexScoringConfig.TopTrumpControl.CardName);

                                // A lost hand, or a win with no range, stores an empty detail so
                                // the list stays aligned with hands.
                                handsBonuses.Add(handBonus ?? new ResultDetail(split, null));
                            }
                        }
                    }
                }

                /// <summary>
                /// Returns the value of the card's first category with that name, or 0 if the card
                /// lacks it, which can decide a hand.
                /// </summary>
                private decimal GetScore(TopTrumpCard card, string categoryName)
                {
                    decimal result = 0;

                    foreach (var item in card.Category)
                    {
                        if (item.Name == categoryName)
                        {
                            result = item.Value;
                            break;
                        }
                    }
                    return result;
                }

                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    var exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    // One column group per dealer card. Hands not reached get null, so every entry
                    // has the same column layout.
                    for (int i = 0; i < Result.CourseVariant.Course.ComplexScoringConfig.TopTrumpSettings.DealerCards.Length; i++)
                    {
                        exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, (handsBonuses.Count > i) ? handsBonuses[i] : null, "Hand " + (i + 1).ToString(), false));
                    }

                    return exportColumns.ToArray();
                }
            }

            private partial class PokerResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Components that build the result details for this processor.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
            
                /// <summary>
                /// These hold the number of values declared in the suit and rank enums.
                /// </summary>
                private int numSuits;
                private int numRanks;

                /// <summary>
                /// Index into the course's PokerPhase array; it starts at -1, below the first index
                /// 0.
                /// </summary>
                private int currentPhasePtr;

                private List<PokerBetControl> betDips;

                private ResultDetailTotal ascendingHandsBonus;

                List<PunchCompetitor> compsWhoAreCards;
                private List<PlayingCard> initialCardsUsed;

                /// <summary>
                /// Per-phase arrays, one slot per PokerPhase.
                /// </summary>
                private Hand[] phaseHands;
                private Bet[] betsPerPhase;
                /// <summary>
                /// One slot per punch competitor.
                /// </summary>
                private PlayingCard[] lastHand;

                /// <summary>
                /// Each competitor's card in the current hand.
                /// </summary>
                private Dictionary<PunchCompetitor, PlayingCard> currentCards;
                private Dictionary<PunchCompetitor, PokerWildcardControl> firstWildcardDips;

                /// <summary>
                /// Per-competitor counts for each deck point control.
                /// </summary>
                private Dictionary<CourseControl, Dictionary<PunchCompetitor, int>> deckPointVisitsPhase;

                public PokerResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings != null; }
                }

                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    numSuits = Enum.GetValues(typeof(PlayingCardSuit)).Length;
                    numRanks = Enum.GetValues(typeof(PlayingCardRank)).Length;

                    currentPhasePtr = -1;

                    betDips = new List<PokerBetControl>();
                    ascendingHandsBonus = null;

                    compsWhoAreCards = new List<PunchCompetitor>();
                    initialCardsUsed = new List<PlayingCard>();

                    // Both arrays get one slot per configured phase.
                    phaseHands = new Hand[Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerPhase.Length];
                    betsPerPhase = new Bet[Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.PokerPhase.Length];

                    // One slot per punch competitor, in Result.PunchCompetitors order.
                    lastHand = new PlayingCard[Result.PunchCompetitors.Length];
                    currentCards = new Dictionary<PunchCompetitor, PlayingCard>();
                    firstWildcardDips = new Dictionary<PunchCompetitor, PokerWildcardControl>();
                    // Pre-seeding null gives every competitor a key, so reading currentCards[comp]
                    // or firstWildcardDips[comp] never throws KeyNotFoundException.
                    foreach (var comp in Result.PunchCompetitors)
                    {
                        currentCards.Add(comp, null);
                        firstWildcardDips.Add(comp, null);
                    }

                    deckPointVisitsPhase = new Dictionary<CourseControl, Dictionary<PunchCompetitor, int>>();
                    // Only controls configured as poker deck points get an entry.
                    foreach (var control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.PokerDeckPointControl != null)
                        {
                            deckPointVisitsPhase.Add(control, new Dictionary<PunchCompetitor, int>());
                        }
                    }
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Sets every competitor's card to null but keeps the keys seeded in
                /// InitaliseStorage.
                /// </summary>
                private void ClearCurrentHand()
                {
                    foreach (var comp in Result.PunchCompetitors)
                    {
                        currentCards[comp] = null;
                    }
                }

                /// <summary>
                /// Base handling runs first. The phase check runs only when an elapsed time is
                /// supplied, so a null elapsed time skips it for this punch.
                /// </summary>
                public override void BeforePunch(TimeSpan? elapsedAllowForExcluded, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.BeforePunch(elapsedAllowForExcluded, createSplitForAdjustment);

                    if (elapsedAllowForExcluded != null)
                    {
                        CheckForPhaseChange(elapsedAllowForExcluded.Value, createSplitForAdjustment);
                    }
                }
            }
        }
    }
}
