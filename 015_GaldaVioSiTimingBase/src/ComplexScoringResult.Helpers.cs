/*
 * Holds several nested result processors for complex scoring: a Knight helper that tracks a
 * knight's training-point visits, plus processors for estimate deliveries, top trump hands, poker
 * hands and takeovers or alliances. Each processor switches itself on through ProcessorApplies
 * when the course's ComplexScoringConfig carries its settings block. ProcessPunch then handles one
 * punch at a time, keeping its progress in fields between calls, so results depend on the order in
 * which punches are fed in. Outcomes are written as notes on the ResultLine and as bonus, penalty
 * or fail details, and ExportColumns turns the stored per-item results into extra export columns.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class KnightResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Wraps a KnightPoint together with the training-point controls the knight has
                /// visited, so a skill level combines the knight's own skills with those picked up
                /// from every visited point.
                /// </summary>
                private class Knight
                {
                    /// <summary>
                    /// Source of the knight's name and base skills; it is set once in the
                    /// constructor.
                    /// </summary>
                    private KnightPoint knight;
                    /// <summary>
                    /// Holds each training-point control at most once, because VisistTrainingPoint
                    /// refuses any control that the list already contains.
                    /// </summary>
                    private List<CourseControl> trainingPointsVisited = new List<CourseControl>();

                    public Knight(KnightPoint knightPoint)
                    {
                        knight = knightPoint;
                    }

                    public string KnightName
                    {
                        get { return knight.KnightName; }
                    }

                    /// <summary>
                    /// Sums the Percentage of every KnightSkill whose Type matches, first from the
                    /// knight itself and then from the KnightPoint of each visited control. For
                    /// example, a base Sword 20 plus visited points giving Sword 10 and Sword 15
                    /// yields 45. Several matching entries on one source all add, and a type that
                    /// appears nowhere yields 0.
                    /// </summary>
                    public int GetSkillLevel(string type)
                    {
                        int skill = 0;
                        foreach (KnightSkill ks in knight.KnightSkill)
                            if (ks.Type == type)
                                skill += ks.Percentage;
                        foreach (CourseControl cc in trainingPointsVisited)
                            foreach (KnightSkill ks in cc.ComplexScoringConfig.KnightPoint.KnightSkill)
                                if (ks.Type == type)
                                    skill += ks.Percentage;
                        return skill;
                    }

                    /// <summary>
                    /// A repeat visit adds an "Already visited" note to the line and is not stored
                    /// again, so one point's skills are never counted twice in GetSkillLevel.
                    /// </summary>
                    public void VisistTrainingPoint(ResultLine line, CourseControl trainingPointControl)
                    {
                        if (trainingPointsVisited.Contains(trainingPointControl))
                        {
                            line.AddNote("Already visited");
                            return;
                        }

                        trainingPointsVisited.Add(trainingPointControl);
                    }

                    /// <summary>
                    /// After clearing, GetSkillLevel returns only the knight's base skills until
                    /// new points are visited.
                    /// </summary>
                    public void ClearTrainingPoints()
                    {
                        trainingPointsVisited.Clear();
                    }
                }
            }

            /// <summary>
            /// Runs a delivery as a small state machine. A start control opens a delivery for its
            /// goods, the goods point and a delivery point must both be punched after that, and the
            /// matching finish closes it. The elapsed time is then compared with the team's manual
            /// estimate to scale a time bonus.
            /// </summary>
            private class EstimateDeliveryResultProcesor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Count of completed deliveries. It chooses the per-number DeliveryBonus and is
                /// checked against MinDeliveriesForNotFail in AfterAllPunches.
                /// </summary>
                private int numDeliveriesMade;
                /// <summary>
                /// Goods name of the open delivery. It is set at a start punch and nulled after a
                /// scored finish, and goods-point and finish punches are checked against it.
                /// </summary>
                private string currentDelivery;
                private TimeSpan startTime;
                private bool gotGoodsPoint;
                private bool gotDeliveryPoint;
                /// <summary>
                /// maxPunch and minPunch are reset to the opposite extremes at each start, so the
                /// first UpdateMinMaxPunchTimes call replaces both.
                /// </summary>
                private TimeSpan maxPunch;
                private TimeSpan minPunch;
                /// <summary>
                /// Both priority flags are reset at each delivery start, so a priority start and
                /// finish count only within the current delivery.
                /// </summary>
                private bool priorityDeliveryStart;
                private bool priorityDeliveryFinish;
                /// <summary>
                /// These three maps are keyed by goods name and read by ExportColumns. A goods name
                /// is added at most once, because a second finish for it is turned away once actual
                /// holds that name.
                /// </summary>
                private Dictionary<string, TimeSpan> synchronised = new Dictionary<string, TimeSpan>();
                private Dictionary<string, TimeSpan> actual = new Dictionary<string, TimeSpan>();
                private Dictionary<string, TimeSpan> bonus = new Dictionary<string, TimeSpan>();

                public EstimateDeliveryResultProcesor(ComplexScoringResult result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor is active only when the course config has
                /// EstimateDeliverySettings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.EstimateDeliverySettings != null; }
                }

                /// <summary>
                /// Always returns false and does nothing for punches that are already invalid. A
                /// single control may carry several roles, which are checked in turn: start or
                /// finish, then goods point, then delivery point, then priority.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl != null)
                        {
                            // A start punch resets all per-delivery state, so punching any start,
                            // even for the same goods, abandons the delivery that is open.
                            if (punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.IsFinish == false)
                            {
                                currentDelivery = punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName;
                                startTime = MinPunchTime(punch, false);
                                gotGoodsPoint = false;
                                gotDeliveryPoint = false;
                                maxPunch = TimeSpan.MinValue;
                                minPunch = TimeSpan.MaxValue;
                                priorityDeliveryStart = false;
                                priorityDeliveryFinish = false;
                            }
                            else
                            {
                                // The checks run in order: the finish must match the open goods,
                                // the goods must not already be delivered, and both points must
                                // have been punched since the start.
                                if (currentDelivery != punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName)
                                {
                                    line.AddNote("Not started");
                                }
                                else if (this.actual.ContainsKey(punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName))
                                {
                                    line.AddNote("Already delivered");
                                }
                                else if (!gotGoodsPoint || !gotDeliveryPoint)
                                {
                                    line.AddNote("Incomplete");
                                }
                                else
                                {
                                    // The estimate is the entry's manual value named
                                    // EstimateManualValuePrefix plus the goods name. The cast with
                                    // "as" means a value that is not in seconds is treated as
                                    // missing and gets the "No estimate" note.
                                    GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds estimate = Result.entry.GetManualValue(Result.course.ComplexScoringConfig.EstimateDeliverySettings.EstimateManualValuePrefix + punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) as GaldaVio.SiTimingBase.ManualValue.ManualValueSeconds;
                                    if (estimate == null)
                                    {
                                        line.AddNote("No estimate");
                                    }
                                    else
                                    {
                                        // The counter is raised before the bonus lookup, so the
                                        // first scored delivery looks for the DeliveryNumber 1
                                        // entry. Clearing currentDelivery makes a repeat finish
                                        // report "Not started".
                                        numDeliveriesMade++;
                                        currentDelivery = null;
                                        line.AddNote("Delivery " + numDeliveriesMade.ToString());
                                        TimeSpan deliveryBonus = TimeSpan.Zero;
                                        if (Result.course.ComplexScoringConfig.EstimateDeliverySettings.DeliveryBonus != null)
                                        {
                                            // Only the first entry whose DeliveryNumber matches is
                                            // added, because the loop breaks there and later
                                            // duplicates are ignored.
                                            foreach (EstimateDeliverySettingsDeliveryBonus d in Result.course.ComplexScoringConfig.EstimateDeliverySettings.DeliveryBonus)
                                            {
                                                if (d.DeliveryNumber == numDeliveriesMade)
                                                {
                                                    deliveryBonus += d.BonusTime;
                                                    break;
                                                }
                                            }
                                        }

                                        if (Result.course.ComplexScoringConfig.EstimateDeliverySettings.SynchronisedBonus != null)
                                        {
                                            // The spread runs from the earliest to the latest
                                            // goods-point or delivery-point punch time. Both
                                            // points are required before this branch is reached,
                                            // so the sentinels have already been replaced. For
                                            // example, points at 10:02 and 10:05 give a spread of
                                            // 3 minutes.
                                            TimeSpan sync = maxPunch - minPunch;
                                            line.AddNote("Synchronised " + Result.course.Event.CombinedEvent.FormatTimespanElapsed(sync));
                                            synchronised.Add(punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName, sync);
                                            // The first entry in config order whose To is at least
                                            // the spread wins. With To values of 1 min then 5 min,
                                            // a 3-minute spread takes the 5-minute entry's
                                            // BonusTime.
                                            foreach (EstimateDeliverySettingsSynchronisedBonus b in Result.course.ComplexScoringConfig.EstimateDeliverySettings.SynchronisedBonus)
                                            {
                                                if (b.To >= sync)
                                                {
                                                    deliveryBonus += b.BonusTime;
                                                    break;
                                                }
                                            }
                                        }

                                        double multiplier = 1.0;
                                        // Priority applies only when a priority start and then a
                                        // priority finish were punched since this delivery's
                                        // start.
                                        if (priorityDeliveryFinish)
                                        {
                                            line.AddNote("Priority Delivery");
                                            multiplier = Result.course.ComplexScoringConfig.EstimateDeliverySettings.PriorityDeliveryMultiplier;
                                        }

                                        line.AddNote("Estimate " + estimate);

                                        // The actual time runs from the start's MinPunchTime to
                                        // this finish's MaxPunchTime.
                                        TimeSpan actual = MaxPunchTime(punch, false) - startTime;
                                        line.AddNote("Actual " + Result.course.Event.CombinedEvent.FormatTimespanElapsed(actual));
                                        this.actual.Add(punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName, actual);

                                        // The accuracy band is the absolute gap between the
                                        // estimate and the actual time, so overrunning and
                                        // underrunning by the same amount score alike.
                                        TimeSpan difference = TimeFunctions.Abs(estimate.ValueAsTimeSpan - actual);
                                        foreach (EstimateDeliverySettingsEstimateAccuracy e in Result.course.ComplexScoringConfig.EstimateDeliverySettings.EstimateAccuracy)
                                        {
                                            // The first band whose To covers the gap sets
                                            // PercentageKept. For example, a 600 s bonus with 50%
                                            // kept and multiplier 2 gives 600*50*2/100 = 600 s. If
                                            // no band covers the gap, no bonus is added and
                                            // nothing is stored in the bonus map.
                                            if (e.To >= difference)
                                            {
                                                line.AddNote("Bonus " + e.PercentageKept.ToString() + "%");
                                                TimeSpan b = TimeSpan.FromSeconds(deliveryBonus.TotalSeconds * e.PercentageKept * multiplier / 100.0);
                                                new ResultDetail(Result, line).AddBonusTime(b);
                                                this.bonus.Add(punch.Control.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName, b);
                                                break;
                                            }
                                        }
                                    }

                                }
                            }
                        }

                        // A goods point counts only for the goods of the open delivery, and any
                        // other goods point is noted as "Not started".
                        if (punch.Control.ComplexScoringConfig.EstimateDeliveryGoodsPointControl != null)
                        {
                            if (currentDelivery != punch.Control.ComplexScoringConfig.EstimateDeliveryGoodsPointControl.GoodsName)
                            {
                                line.AddNote("Not started");
                            }
                            else
                            {
                                gotGoodsPoint = true;
                                UpdateMinMaxPunchTimes(punch);
                            }
                        }
                        // A delivery point is not tied to a goods name. Only the first one after
                        // each start counts, because gotDeliveryPoint is cleared only at a start.
                        if (punch.Control.ComplexScoringConfig.EstimateDeliveryDeliveryPointControl != null)
                        {
                            if (gotDeliveryPoint)
                            {
                                line.AddNote("Already delivered");
                            }
                            else
                            {
                                gotDeliveryPoint = true;
                                UpdateMinMaxPunchTimes(punch);
                            }
                        }
                        // A priority finish without an earlier priority start in the same delivery
                        // is noted and ignored.
                        if (punch.Control.ComplexScoringConfig.EstimateDeliveryPriorityDeliveryControl != null)
                        {
                            if (punch.Control.ComplexScoringConfig.EstimateDeliveryPriorityDeliveryControl.IsFinish == false)
                            {
                                priorityDeliveryStart = true;
                            }
                            else
                            {
                                if (priorityDeliveryStart == false)
                                {
                                    line.AddNote("Not started");
                                }
                                else
                                {
                                    priorityDeliveryFinish = true;
                                }
                            }
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Widens the window held in minPunch and maxPunch to take in this punch's time
                /// range, and this window feeds the synchronised spread.
                /// </summary>
                private void UpdateMinMaxPunchTimes(TeamPunch punch)
                {
                    minPunch = TimeFunctions.MinTime(new TimeSpan[] { minPunch, MinPunchTime(punch, false) });
                    maxPunch = TimeFunctions.MaxTime(new TimeSpan[] { maxPunch, MaxPunchTime(punch, false) });
                }

                /// <summary>
                /// When fewer deliveries than MinDeliveriesForNotFail were scored, a punchless line
                /// marked "Failed" fails the result. For example, a minimum of 3 with 2 made notes
                /// "Only 2 deliveries".
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();

                    if (numDeliveriesMade < Result.course.ComplexScoringConfig.EstimateDeliverySettings.MinDeliveriesForNotFail)
                    {
                        ResultLine markAsFail = new ResultLine(Result, null, false);
                        markAsFail.DescriptionForNoPunch = "Failed";
                        markAsFail.AddNote("Only " + numDeliveriesMade.ToString() + " deliveries");
                        new ResultDetail(Result, markAsFail).Fail();
                    }
                }

                /// <summary>
                /// Adds three columns (Synch, Actual and Bonus) for every finish control on the
                /// course's only variant. The column count depends only on the course, and a goods
                /// name that was never recorded gives a null cell.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> newColumns = new List<ExportColumn>(base.ExportColumns);
                        foreach (CourseControl cc in Result.course.OnlyVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl != null && cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.IsFinish)
                            {
                                newColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, synchronised.ContainsKey(cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) ? (TimeSpan?)synchronised[cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName] : null, cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName + " Synch", null));
                                newColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, actual.ContainsKey(cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) ? (TimeSpan?)actual[cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName] : null, cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName + " Actual", null));
                                newColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, bonus.ContainsKey(cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName) ? (TimeSpan?)bonus[cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName] : null, cc.ComplexScoringConfig.EstimateDeliveryStartOrFinishControl.GoodsName + " Bonus", null));
                            }
                        }
                        return newColumns.ToArray();
                    }
                }
            }

            /// <summary>
            /// Plays a team card against the dealer's cards. Each card-control punch compares the
            /// team card's value in the control's category with the next dealer card, and wins can
            /// earn a range bonus keyed on the number of hands won.
            /// </summary>
            private class TopTrumpResultProcessor : ResultProcessorBaseNew
            {
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                private Dictionary<string, bool> highestWins;
                private Dictionary<string, TopTrumpCard> teamCardLookup;
                private int handsPlayed;
                private int handsWon;
                /// <summary>
                /// Holds one detail per hand played, in play order, so an index matches a hand
                /// number in ExportColumns.
                /// </summary>
                private List<ResultDetailBase> handsBonuses;

                public TopTrumpResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor is active only when the course config has TopTrumpSettings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.TopTrumpSettings != null; }
                }

                /// <summary>
                /// Rebuilds all per-result state from the settings. Dictionary.Add throws if two
                /// categories or two team cards share a name.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    highestWins = new Dictionary<string, bool>();
                    teamCardLookup = new Dictionary<string, TopTrumpCard>();
                    handsPlayed = 0;
                    handsWon = 0;
                    handsBonuses = new List<ResultDetailBase>();
                    foreach (TopTrumpSettingsTopTrumpCategory cat in Result.course.ComplexScoringConfig.TopTrumpSettings.TopTrumpCategory)
                    {
                        highestWins.Add(cat.Name, cat.HighestWins);
                    }
                    foreach (TopTrumpCard teamCard in Result.course.ComplexScoringConfig.TopTrumpSettings.TeamCards)
                    {
                        teamCardLookup.Add(teamCard.Name, teamCard);
                    }
                }

                /// <summary>
                /// This processor never marks a punch invalid.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.TopTrumpControl != null)
                        {
                            // A card name missing from the lookup, either because it was played
                            // and removed below or because it is not among TeamCards, gets the
                            // note and plays no hand.
                            if (!teamCardLookup.ContainsKey(punch.Control.ComplexScoringConfig.TopTrumpControl.CardName))
                            {
                                line.AddNote("Already played card");
                                return;
                            }

                            // The number of rounds is capped by the count of dealer cards, and
                            // handsPlayed is also the index of the next dealer card.
                            if (handsPlayed >= Result.course.ComplexScoringConfig.TopTrumpSettings.DealerCards.Length)
                            {
                                line.AddNote("Already played all rounds");
                                return;
                            }

                            // A category that is missing from a card scores 0 through GetScore.
                            decimal teamScore = GetScore(teamCardLookup[punch.Control.ComplexScoringConfig.TopTrumpControl.CardName], punch.Control.ComplexScoringConfig.TopTrumpControl.Category);
                            decimal dealerScore = GetScore(Result.course.ComplexScoringConfig.TopTrumpSettings.DealerCards[handsPlayed], punch.Control.ComplexScoringConfig.TopTrumpControl.Category);
                            decimal win = teamScore - dealerScore;
                            // Categories where the lowest value wins flip the sign, and categories
                            // not listed in highestWins count as highest wins. For example, team 7
                            // against dealer 9 in a lowest-wins category gives a win of 2. A tie
                            // gives 0, which counts as a loss.
                            if (highestWins.ContainsKey(punch.Control.ComplexScoringConfig.TopTrumpControl.Category) && !highestWins[punch.Control.ComplexScoringConfig.TopTrumpControl.Category])
                                win = -win;
                            string notes = Result.course.ComplexScoringConfig.TopTrumpSettings.DealerCards[handsPlayed].Name.ToString() + ": " + teamScore.ToString() + " vs " + dealerScore.ToString() + " - ";

                            ResultDetailBase rangeResultDetail = null;
                            if (win <= 0)
                            {
                                notes += "lose";
                            }
                            else
                            {
                                notes += "win";
                                handsWon++;
                                if (Result.course.ComplexScoringConfig.TopTrumpSettings.BonusPenaltyRange != null)
                                {
                                    // The range bonus is looked up by the running win count, so
                                    // the third win passes 3.
                                    rangeResultDetail = bonusPenaltyRangeResultComponent.AddRangeResultToCurrentLine(Result, line, Result.course.ComplexScoringConfig.TopTrumpSettings.BonusPenaltyRange, handsWon);
                                }
                            }
                            line.AddNote(notes);

                            handsPlayed++;
                            teamCardLookup.Remove(punch.Control.ComplexScoringConfig.TopTrumpControl.CardName);
                            // A lost hand still adds an empty ResultDetail, so later hands keep
                            // their positions in the list.
                            handsBonuses.Add(rangeResultDetail ?? new ResultDetail(Result, line));
                        }
                    }
                }

                /// <summary>
                /// Returns the value of the first category with a matching name, or 0 when none
                /// matches.
                /// </summary>
                private decimal GetScore(TopTrumpCard card, string categoryName)
                {
                    decimal score = 0;
                    foreach (TopTrumpCardCategory cat in card.Category)
                    {
                        if (cat.Name == categoryName)
                        {
                            score = cat.Value;
                            break;
                        }
                    }
                    return score;
                }

                /// <summary>
                /// Adds one "Hand n" column per dealer card, with a null detail for hands not yet
                /// played.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> all = new List<ExportColumn>(base.ExportColumns);
                        for (int i = 0; i < Result.course.ComplexScoringConfig.TopTrumpSettings.DealerCards.Length; i++)
                        {
                            all.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, (handsBonuses.Count > i ? handsBonuses[i] : null), "Hand " + (i + 1).ToString(), false));
                        }
                        return all.ToArray();
                    }
                }
            }

            /// <summary>
            /// Builds a five-card poker hand from card controls. A bank control scores the hand
            /// against that control's PokerHand entries and then starts a new hand.
            /// </summary>
            private class PokerResultProcessor : ResultProcessorBaseOld
            {
                private OpenBandResultComponent openBandResultComponent = new OpenBandResultComponent();
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                /// <summary>
                /// cardsUsedBefore lasts across all hands and is used to refuse reuse, while
                /// currentCards is the hand being built and is emptied at each bank.
                /// </summary>
                private List<PlayingCard> cardsUsedBefore = new List<PlayingCard>();
                private List<PlayingCard> currentCards = new List<PlayingCard>();

                public PokerResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor is active only when the course config has PokerSettings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.PokerSettings != null; }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.PlayingCard != null)
                        {
                            // A control can offer several cards, and each one is handled on its
                            // own.
                            foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.PlayingCard pc in punch.Control.ComplexScoringConfig.PlayingCard)
                            {
                                // A fresh card instance is compared by suit and denomination, so
                                // Contains finds earlier cards with the same value.
                                PlayingCard card = new PlayingCard(pc.Suit, pc.Denomination);
                                // A card with no OpenBand is always open. Otherwise it counts only
                                // when the band is open for this punch's time range.
                                if (pc.OpenBand == null || openBandResultComponent.IsOpen(pc.OpenBand, MinPunchTime(punch, false), MaxPunchTime(punch, false)))
                                {
                                    line.AddNote(pc.Label);
                                    // A card is refused when it is already in the current hand, or
                                    // when PlayingCardReuse is off and the card was collected at
                                    // any earlier point.
                                    if (!Result.course.ComplexScoringConfig.PokerSettings.PlayingCardReuse && cardsUsedBefore.Contains(card) || currentCards.Contains(card))
                                    {
                                        line.AddNote("Used before");
                                    }
                                    else
                                    {
                                        // The card is marked as used before the five-card limit is
                                        // checked, so a card offered to a full hand still ends up
                                        // in cardsUsedBefore.
                                        if (!cardsUsedBefore.Contains(card))
                                        {
                                            cardsUsedBefore.Add(card);
                                        }
                                        if (currentCards.Count >= 5)
                                        {
                                            line.AddNote("Already got 5 cards");
                                        }
                                        else
                                        {
                                            currentCards.Add(card);
                                        }
                                    }
                                }
                            }
                        }
                        // Banking with fewer than five cards scores nothing. In both cases the
                        // hand is cleared, so the next card starts a new hand.
                        if (punch.Control.ComplexScoringConfig.PokerBankControl != null)
                        {
                            if (currentCards.Count < 5)
                            {
                                line.AddNote("Fewer than 5 cards");
                            }
                            else
                            {
                                PokerHandType hand = GetHandType();
                                line.AddNote(CommonFunctions.FormatEnumName(hand.ToString()).Replace(" OfA ", " of a "));
                                // Every PokerHand entry whose Type matches the hand applies its
                                // bonus or penalty, so several matching entries all take effect.
                                foreach (PokerBankControlPokerHand pokerHand in punch.Control.ComplexScoringConfig.PokerBankControl.PokerHand)
                                {
                                    if (pokerHand.Type == hand)
                                    {
                                        bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control, pokerHand.BonusPenaltyTimeOrPoints, null);
                                    }
                                }
                            }
                            currentCards.Clear();
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Classifies the cards in currentCards and is called only once five are held.
                /// </summary>
                private PokerHandType GetHandType()
                {
                    bool isFlush = true;
                    bool isStraight = true;
                    bool isRoyal = true;
                    int most = 0, twoNumerous = 0;
                    // A hand is royal when every one of its denominations is in this set.
                    List<PlayingCardDenomination> royalFlush = new List<PlayingCardDenomination>(new PlayingCardDenomination[] { PlayingCardDenomination.Item10, PlayingCardDenomination.J, PlayingCardDenomination.Q, PlayingCardDenomination.K, PlayingCardDenomination.A });

                    PlayingCardSuit? lastSuit = null;
                    PlayingCardDenomination? lastDenomination = null;
                    Dictionary<PlayingCardDenomination, int> denominationCount = new Dictionary<PlayingCardDenomination, int>();

                    PlayingCard[] sortedCards = currentCards.ToArray();
                    // Sorting uses CompareTo, which orders by denomination only.
                    Array.Sort<PlayingCard>(sortedCards);
                    // When the ace sorts first and a king last, the ace is rotated to the end. For
                    // example, A,10,J,Q,K becomes 10,J,Q,K,A so the run can be read as ending in
                    // the ace.
                    if (sortedCards[0].Denomination == PlayingCardDenomination.A && sortedCards[sortedCards.Length - 1].Denomination == PlayingCardDenomination.K)
                    {
                        PlayingCard last = sortedCards[0];
                        for (int i = 0; i < sortedCards.Length - 1; i++)
                        {
                            sortedCards[i] = sortedCards[i + 1];
                        }
                        sortedCards[sortedCards.Length - 1] = last;
                    }

                    foreach (PlayingCard pc in sortedCards)
                    {
                        // A flush needs each card's suit to equal that of the card before it.
                        if (lastSuit != null && lastSuit != pc.Suit)
                        {
                            isFlush = false;
                        }
                        lastSuit = pc.Suit;

                        if (lastDenomination != null)
                        {
                            bool bonusStraight = false;
                            // Each card must be one denomination above the previous one, or be an
                            // ace following a king, otherwise the hand is not a straight.
                            if (pc.Denomination == lastDenomination + 1)
                            {
                                bonusStraight = true;
                            }
                            if (pc.Denomination == PlayingCardDenomination.A && lastDenomination == PlayingCardDenomination.K)
                            {
                                bonusStraight = true;
                            }
                            if (!bonusStraight)
                            {
                                isStraight = false;
                            }
                        }
                        lastDenomination = pc.Denomination;

                        if (!royalFlush.Contains(pc.Denomination))
                        {
                            isRoyal = false;
                        }

                        if (denominationCount.ContainsKey(pc.Denomination) == false)
                        {
                            denominationCount.Add(pc.Denomination, 0);
                        }
                        denominationCount[pc.Denomination]++;
                    }

                    // Keeps the largest and second-largest denomination counts whatever the key
                    // order. For example, counts of 2 then 3 end as most=3 and twoNumerous=2,
                    // giving FullHouse.
                    foreach (PlayingCardDenomination d in denominationCount.Keys)
                    {
                        int c = denominationCount[d];
                        if (c > most)
                        {
                            twoNumerous = most;
                            most = c;
                        }
                        else if (c > twoNumerous)
                        {
                            twoNumerous = c;
                        }
                    }

                    // Flush and straight checks come before the count-based checks. A royal result
                    // needs flush, straight and all-royal denominations together.
                    if (isFlush)
                    {
                        if (!isStraight)
                            return PokerHandType.Flush;
                        if (isRoyal)
                            return PokerHandType.RoyalFlush;
                        return PokerHandType.StraightFlush;
                    }
                    else if (isStraight)
                    {
                        return PokerHandType.Straight;
                    }
                    else
                    {
                        switch (most)
                        {
                            case 4:
                                return PokerHandType.FourOfAKind;
                            case 3:
                                if (twoNumerous == 2)
                                    return PokerHandType.FullHouse;
                                return PokerHandType.ThreeOfAKind;
                            case 2:
                                if (twoNumerous == 2)
                                    return PokerHandType.TwoPairs;
                                return PokerHandType.OnePair;
                            default:
                                return PokerHandType.NoPair;
                        }
                    }
                }

                /// <summary>
                /// A card with value equality on suit and denomination, but ordering on
                /// denomination alone.
                /// </summary>
                private class PlayingCard : IComparable<PlayingCard>
                {
                    /// <summary>
                    /// The object casts compare references, so these checks do not call this
                    /// operator again.
                    /// </summary>
                    public static bool operator ==(PlayingCard x, PlayingCard y)
                    {
                        if ((object)x == (object)y)
                            return true;
                        if ((object)x == null || (object)y == null)
                            return false;
                        return x.Equals(y);
                    }
                    public static bool operator !=(PlayingCard x, PlayingCard y)
                    {
                        return !(x == y);
                    }

                    private PlayingCardSuit suit;
                    private PlayingCardDenomination denomination;

                    public PlayingCard(PlayingCardSuit suit, PlayingCardDenomination denomination)
                    {
                        this.suit = suit;
                        this.denomination = denomination;
                    }

                    public PlayingCardSuit Suit
                    {
                        get { return suit; }
                    }

                    public PlayingCardDenomination Denomination
                    {
                        get { return denomination; }
                    }

                    /// <summary>
                    /// Any PlayingCard argument goes to the typed Equals, and anything else falls
                    /// back to reference equality.
                    /// </summary>
                    public override bool Equals(object obj)
                    {
                        if (obj is PlayingCard)
                            return this.Equals(obj as PlayingCard);
                        return base.Equals(obj);
                    }

                    public bool Equals(PlayingCard other)
                    {
                        return this.suit == other.suit && this.denomination == other.denomination;
                    }

                    /// <summary>
                    /// XOR of the suit and denomination hashes, so equal cards always hash alike,
                    /// as Equals requires.
                    /// </summary>
                    public override int GetHashCode()
                    {
                        return this.suit.GetHashCode() ^ this.denomination.GetHashCode();
                    }

                    /// <summary>
                    /// Suit is ignored, so cards of the same denomination compare equal and their
                    /// relative order after sorting is not fixed.
                    /// </summary>
                    public int CompareTo(PlayingCard other)
                    {
                        return this.denomination.CompareTo(other.denomination);
                    }
                }
            }

            private partial class TakeoverOrAllianceSettingsResultProcessor : ResultProcessorBaseNew
            {
                private OpenBandResultComponent openBandResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private Dictionary<int, TakeoverOrAllianceSettingsTakeoverOrAllianceItem> itemLookup;
                private Dictionary<string, int> regionsToItemCount;
                private Dictionary<CardNumber, TakeoverOrAllianceRoleControl> rolesAssigned;
                private List<int> itemPointsVisited;
                private List<int> itemPointsWithSupplyLines;
                private List<int> alliancesMade;
                private Dictionary<int, ResultDetailTotal> takeoversMadeWithBonuses;
                private Dictionary<string, int> regionalTakeoversMade;
                private Dictionary<string, ResultDetailTotal> regionalBonuses;
                private int baseTakeoverSkill;
                private int extraTakeoverSkill;
                private int extraAllianceSkill;

                public TakeoverOrAllianceSettingsResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor is active only when the course config has
                /// TakeoverOrAllianceSettings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.TakeoverOrAllianceSettings != null; }
                }
            }
        }
    }
}
