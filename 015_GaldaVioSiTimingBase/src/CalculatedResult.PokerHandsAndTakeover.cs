/*
 * Scores two kinds of complex course inside the CalculatedResult result processors: poker, where a
 * set of playing cards is classified into a hand and exported as per-type and per-phase columns,
 * and takeover or alliance, where punches on item controls are judged against role skills and open
 * bands. Hand.Evaluate sorts and scans the cards once to detect flush, straight and same-rank
 * groups, then picks the hand type and the cards that earn it. The takeover processor keeps
 * per-result state that InitaliseStorage resets; IsInvalid screens role punches, ProcessPunch then
 * updates roles, skill pools, visited items, supply lines, alliances and takeovers in punch order,
 * and AfterAllPunches adds a failing adjustment when too few takeovers were made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Caluclated Results
    /// </summary>
    public static partial class CalculatedResult
    {
        /// <summary>
        /// Result Processor for complex courses which implement Poker or Takeover or Alliance scoring
        /// </summary>
        private static partial class ResultProcessorContainerComplex
        {
            private partial class PokerResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Outcome of classifying one set of cards: the hand type and the cards that earn
                /// it, plus the success flag and bonus stored later through SetResult.
                /// </summary>
                private class Hand
                {
                    /// <summary>
                    /// Evaluate the hand
                    /// </summary>
                    /// <param name="hand"></param>
                    /// <returns></returns>
                    static public Hand Evaluate(SiTimingBase.ComplexScoringConfig.PlayingCard[] hand)
                    {
                        #region All hands

                        // An empty hand yields a Hand with a null HandType and no scoring cards,
                        // so later readers of HandType must allow for null.
                        if (hand.Length == 0)
                        {
                            return new Hand(null, new SiTimingBase.ComplexScoringConfig.PlayingCard[0]);
                        }

                        bool flush = true;
                        bool straight = true;
                        bool royalFlush = true;
                        SiTimingBase.ComplexScoringConfig.PlayingCard[] longestRankArray = new SiTimingBase.ComplexScoringConfig.PlayingCard[0];
                        SiTimingBase.ComplexScoringConfig.PlayingCard[] otherArray = new SiTimingBase.ComplexScoringConfig.PlayingCard[0];
                        SiTimingBase.ComplexScoringConfig.PlayingCard highCardForAllHandTypes = null;
                        // Sorts the caller's array in place using PlayingCard's own ordering, so
                        // the caller sees the reordered cards, and the Hand returned for flushes,
                        // straights and full houses holds this same array.
                        Array.Sort<SiTimingBase.ComplexScoringConfig.PlayingCard>(hand);

                        // As Ace can be high, move Ace to the end when the hand ends with a King
                        if (hand.Length >= 2 && hand[0].Rank == SiTimingBase.ComplexScoringConfig.PlayingCardRank.A && hand[hand.Length - 1].Rank == SiTimingBase.ComplexScoringConfig.PlayingCardRank.K)
                        {
                            // Rotates the Ace from the front to the back, e.g. A,T,J,Q,K becomes
                            // T,J,Q,K,A, so the straight test below sees Ace directly after King.
                            SiTimingBase.ComplexScoringConfig.PlayingCard aceCard = hand[0];
                            for (int i = 0; i < hand.Length - 1; i++)
                            {
                                hand[i] = hand[i + 1];
                            }
                            hand[hand.Length - 1] = aceCard;
                        }

                        // A hand counts as royal only if every card's rank is in this set;
                        // together with a five-card straight flush that means T,J,Q,K,A.
                        List<SiTimingBase.ComplexScoringConfig.PlayingCardRank> royalRanks = new List<SiTimingBase.ComplexScoringConfig.PlayingCardRank>(new SiTimingBase.ComplexScoringConfig.PlayingCardRank[] { SiTimingBase.ComplexScoringConfig.PlayingCardRank.T, SiTimingBase.ComplexScoringConfig.PlayingCardRank.J, SiTimingBase.ComplexScoringConfig.PlayingCardRank.Q, SiTimingBase.ComplexScoringConfig.PlayingCardRank.K, SiTimingBase.ComplexScoringConfig.PlayingCardRank.A });

                        // First card suit
                        SiTimingBase.ComplexScoringConfig.PlayingCardSuit? suit = null;

                        // Last card rank
                        SiTimingBase.ComplexScoringConfig.PlayingCardRank? previousRank = null;

                        // Collect playing cards for each card rank
                        // A hand with 7♥7♠7♦ would have dictionary entry for rank 7 of List(7♥,7♠,7♦)
                        Dictionary<SiTimingBase.ComplexScoringConfig.PlayingCardRank, List<SiTimingBase.ComplexScoringConfig.PlayingCard>> dictionaryRankToCards = new Dictionary<SiTimingBase.ComplexScoringConfig.PlayingCardRank, List<SiTimingBase.ComplexScoringConfig.PlayingCard>>();

                        // Fill variables and dictionary
                        foreach (SiTimingBase.ComplexScoringConfig.PlayingCard card in hand)
                        {
                            // Is flush
                            if (suit.HasValue && suit.Value != card.Suit)
                            {
                                // Not flush
                                flush = false;
                            }
                            // Each card is compared with the previous card's suit, so any change
                            // of suit between neighbours clears the flag; one suit throughout
                            // keeps it true.
                            suit = card.Suit;

                            // Is straight
                            if (previousRank.HasValue)
                            {
                                bool isIncremented = false;
                                // Relies on the PlayingCardRank enum values following rank order,
                                // so 7 then 8 counts as a step; a repeated rank fails this test,
                                // so any pair breaks the straight.
                                if (card.Rank == previousRank.Value + 1)
                                {
                                    // Is two, three, four etc.
                                    isIncremented = true;
                                }
                                // Covers the King to Ace step, which the enum arithmetic alone
                                // does not give once the Ace has been rotated to the end.
                                if (card.Rank == SiTimingBase.ComplexScoringConfig.PlayingCardRank.A && previousRank.Value == SiTimingBase.ComplexScoringConfig.PlayingCardRank.K)
                                {
                                    // Ace follows King
                                    isIncremented = true;
                                }
                                // One failed step anywhere clears the straight flag for the whole
                                // hand; a single card never fails, which is why the length check
                                // follows later.
                                if (!isIncremented)
                                {
                                    // Not straight
                                    straight = false;
                                }
                            }
                            // Stored after the checks so the next card is compared with this one.
                            previousRank = card.Rank;

                            // Is royal flush
                            if (!royalRanks.Contains(card.Rank))
                            {
                                // Not royal flush
                                royalFlush = false;
                            }

                            // Collect cards of same rank in list
                            if (!dictionaryRankToCards.ContainsKey(card.Rank))
                            {
                                // Groups cards by rank, e.g. 7♥,7♠,K♦ gives 7 → [7♥,7♠] and K →
                                // [K♦]; the group sizes decide pairs, trips and full houses.
                                dictionaryRankToCards.Add(card.Rank, new List<SiTimingBase.ComplexScoringConfig.PlayingCard>());
                            }
                            dictionaryRankToCards[card.Rank].Add(card);

                            // Find high card for high card hand, Ace counts as highest
                            if (highCardForAllHandTypes == null || card.Rank > highCardForAllHandTypes.Rank || card.Rank == SiTimingBase.ComplexScoringConfig.PlayingCardRank.A)
                            {
                                // A card replaces the current high card when its rank compares
                                // greater or whenever it is an Ace, so among several Aces the last
                                // one scanned is kept.
                                highCardForAllHandTypes = card;
                            }
                        }

                        // Find the longest and second longest lists of cards of the same rank
                        foreach (SiTimingBase.ComplexScoringConfig.PlayingCardRank rank in dictionaryRankToCards.Keys)
                        {
                            // Keeps the largest group in longestRankArray and the next largest in
                            // otherArray; a new longest pushes the old one down to otherArray.
                            SiTimingBase.ComplexScoringConfig.PlayingCard[] rankArray = dictionaryRankToCards[rank].ToArray();
                            // Ties do not displace the longest: with 7,7,9,9,K the first pair met
                            // becomes longest (2 > 0), the second fails 2 > 2 and becomes other (2
                            // > 0), and the K is ignored.
                            if (rankArray.Length > longestRankArray.Length)
                            {
                                otherArray = longestRankArray;
                                longestRankArray = rankArray;
                            }
                            else if (rankArray.Length > otherArray.Length)
                            {
                                otherArray = rankArray;
                            }
                        }
                        #endregion

                        // Flush hand
                        if (flush && hand.Length == 5)
                        {
                            // Only a five-card hand can be a flush or straight; a one-suit hand
                            // that is not also a straight scores as a plain flush with all five
                            // cards.
                            if (!straight)
                            {
                                return new Hand(ComplexScoringConfig.PokerHandType.Flush, hand);
                            }
                            else if (royalFlush)
                            {
                                // Straight plus flush plus every rank in the royal set gives a
                                // royal flush.
                                return new Hand(ComplexScoringConfig.PokerHandType.RoyalFlush, hand);
                            }
                            else
                            {
                                // Any other straight flush, e.g. 5,6,7,8,9 of one suit.
                                return new Hand(ComplexScoringConfig.PokerHandType.StraightFlush, hand);
                            }
                        }
                        else if (straight && hand.Length == 5)
                        {
                            // Five consecutive ranks of mixed suits; the whole sorted hand is the
                            // scoring set.
                            return new Hand(ComplexScoringConfig.PokerHandType.Straight, hand);
                        }
                        else
                        {
                            #region Non-flush hands
                            // The size of the biggest same-rank group picks the type; sizes other
                            // than 2 to 4, including a group of five, fall to the high-card case.
                            switch (longestRankArray.Length)
                            {
                                case 4:
                                    // Four of a kind
                                    return new Hand(ComplexScoringConfig.PokerHandType.FourOfAKind, longestRankArray);
                                case 3:
                                    // Three of one rank plus two of another, e.g. 7,7,7,K,K, is a
                                    // full house scored with the whole hand; otherwise only the
                                    // three matching cards score.
                                    if (otherArray.Length == 2)
                                    {
                                        // Full house
                                        return new Hand(ComplexScoringConfig.PokerHandType.FullHouse, hand);
                                    }
                                    // Three of a kind
                                    return new Hand(ComplexScoringConfig.PokerHandType.ThreeOfAKind, longestRankArray);
                                case 2:
                                    // Two groups of two give two pairs scored with both pairs'
                                    // four cards; a single pair scores with just its two cards.
                                    if (otherArray.Length == 2)
                                    {
                                        // Combining two pairs
                                        List<SiTimingBase.ComplexScoringConfig.PlayingCard> playingCards = new List<SiTimingBase.ComplexScoringConfig.PlayingCard>();
                                        playingCards.AddRange(longestRankArray);
                                        playingCards.AddRange(otherArray);
                                        return new Hand(ComplexScoringConfig.PokerHandType.TwoPairs, playingCards.ToArray());
                                    }
                                    else
                                    {
                                        // One pair
                                        return new Hand(ComplexScoringConfig.PokerHandType.OnePair, longestRankArray);
                                    }
                                // Reached only for non-empty hands, so highCardForAllHandTypes is
                                // set; the single high card is the scoring set.
                                default:
                                    // High card
                                    return new Hand(ComplexScoringConfig.PokerHandType.HighCard, new SiTimingBase.ComplexScoringConfig.PlayingCard[] { highCardForAllHandTypes });
                            }
                            #endregion
                        }
                    }

                    /// <summary>
                    /// Private so hands are only built by Evaluate, which guarantees the type and
                    /// scoring cards match.
                    /// </summary>
                    private Hand(ComplexScoringConfig.PokerHandType? handType, ComplexScoringConfig.PlayingCard[] scoringCards)
                    {
                        this.HandType = handType;
                        this.ScoringCards = scoringCards;
                    }
                    public ComplexScoringConfig.PokerHandType? HandType { get; private set; }
                    public ComplexScoringConfig.PlayingCard[] ScoringCards { get; private set; }
                    /// <summary>
                    /// Records, after evaluation, whether the hand counted and the bonus it earned;
                    /// the export below only reports hands whose Success is true.
                    /// </summary>
                    public void SetResult(bool success, ResultDetailTotal bonus)
                    {
                        this.Success = success;
                        this.Bonus = bonus;
                    }
                    public bool Success { get; private set; }
                    public ResultDetailTotal Bonus { get; private set; }
                }
                /// <summary>
                /// Appends poker columns to the base columns in a fixed order: per hand type a
                /// count and a bonus total, then a hand and bonus per phase, then the ascending
                /// hands bonus when configured.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    System.Collections.Generic.List<ExportColumn> columns = new System.Collections.Generic.List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    // Loops over every PokerHandType enum value, so each type gets its two columns
                    // even when no hand of that type succeeded (count 0, empty bonus set).
                    foreach (SiTimingBase.ComplexScoringConfig.PokerHandType pokerHandType in Enum.GetValues(typeof(SiTimingBase.ComplexScoringConfig.PokerHandType)))
                    {
                        // Count successful hands of this type and collect their bonuses
                        int count = 0;
                        List<ResultDetailTotal> bonuses = new List<ResultDetailTotal>();
                        foreach (Hand hand in phaseHands)
                        {
                            // Unsuccessful hands are left out of both the count and the bonus
                            // total, e.g. three successful pairs give "… Hands" = 3 and a bonus
                            // built from their three bonuses.
                            if (hand.Success && hand.HandType.Value == pokerHandType)
                            {
                                count++;
                                bonuses.Add(hand.Bonus);
                            }
                        }
                        columns.Add(new ExportColumnInt(entryEvent, count, HandTypeToString(pokerHandType) + " Hands"));
                        // The bonuses of all successful hands of this type are combined into one
                        // ResultDetailTotal for the export.
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(this.Result, bonuses.ToArray()), HandTypeToString(pokerHandType) + " Bonus", false));
                    }

                    // Phase columns are numbered from 1, so phaseHands[0] becomes "Phase 1 Hand".
                    for (int i = 0; i < phaseHands.Length; i++)
                    {
                        // A phase whose hand did not succeed exports a null hand name and a null
                        // bonus rather than its evaluated type.
                        columns.Add(new ExportColumnString(entryEvent, phaseHands[i].Success ? HandTypeToString(phaseHands[i].HandType.Value) : null, "Phase " + (i + 1).ToString() + " Hand"));
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entryEvent, phaseHands[i].Success ? phaseHands[i].Bonus : null, "Phase " + (i + 1).ToString() + " Bonus", false));
                    }

                    // The ascending hands bonus column appears only when the course configures
                    // that bonus, and is labelled with its Description.
                    if (this.Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.AscendingHandsBonus != null)
                    {
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entryEvent, ascendingHandsBonus, this.Result.CourseVariant.Course.ComplexScoringConfig.PokerSettings.AscendingHandsBonus.Description, false));
                    }
                    return columns.ToArray();
                }
                /// <summary>
                /// Holds one wager: the stake, the hand type bet on and the phase the bet was
                /// placed in; all values are fixed at construction.
                /// </summary>
                private class Bet
                {
                    public Bet(int stake, ComplexScoringConfig.PokerHandType handType, int phaseBetPlacedIn)
                    {
                        this.Stake = stake;
                        this.HandType = handType;
                        this.PhaseBetPlacedIn = phaseBetPlacedIn;
                    }
                    public int Stake { get; private set; }
                    public ComplexScoringConfig.PokerHandType HandType { get; private set; }
                    public int PhaseBetPlacedIn { get; private set; }
                }
            }
            #region OpenBand classes
            private partial class TakeoverOrAllianceSettingsResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Answers whether an open band is open at a given time; used to decide which
                /// required levels apply to a punch.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;
                /// <summary>
                /// Turns a configured bonus or penalty into a ResultDetailTotal for item and region
                /// rewards.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Item number to item config, filled from the course settings in InitaliseStorage;
                /// looked up for start flags, neighbours and regions.
                /// </summary>
                private Dictionary<int, ComplexScoringConfig.TakeoverOrAllianceSettingsTakeoverOrAllianceItem> itemLookup;
                /// <summary>
                /// Number of items per region name; a region is complete when its takeover count
                /// reaches this figure.
                /// </summary>
                private Dictionary<string, int> regionsToItemCount;
                /// <summary>
                /// Competitor to role, filled as role controls are punched; a competitor appears at
                /// most once because IsInvalid rejects a second role.
                /// </summary>
                private Dictionary<PunchCompetitor, ComplexScoringConfig.TakeoverOrAllianceRoleControl> rolesAssigned;
                /// <summary>
                /// Item numbers already punched; a second punch on any of them is noted and
                /// ignored.
                /// </summary>
                private List<int> itemPointsVisited;
                /// <summary>
                /// Items reachable because a neighbour has been visited; an item needs this or
                /// PossibleStart to be played.
                /// </summary>
                private List<int> itemPointsWithSupplyLines;
                /// <summary>
                /// Item numbers of alliances made, counted against MaxAlliances.
                /// </summary>
                private List<int> alliancesMade;
                /// <summary>
                /// Item number to bonus for each takeover; its Count is compared with
                /// MinTakeoversToNotFail and its keys stop a second takeover of an item.
                /// </summary>
                private Dictionary<int, ResultDetailTotal> takeoversMadeWithBonuses;
                /// <summary>
                /// Takeovers made per region name, pre-seeded with 0 so the increment in
                /// ProcessPunch finds the key.
                /// </summary>
                private Dictionary<string, int> regionalTakeoversMade;
                /// <summary>
                /// Region bonus recorded once a region's items have all been taken over; the value
                /// may be null when the region has no bonus configured.
                /// </summary>
                private Dictionary<string, ResultDetailTotal> regionalBonuses;
                /// <summary>
                /// Skill added only to takeovers, raised by items that carry a BonusTakeoverSkill.
                /// </summary>
                private int baseTakeoverSkill;
                /// <summary>
                /// Pools filled by extra skill controls and drawn down by the required skill of
                /// attempts; never below 0.
                /// </summary>
                private int extraTakeoverSkill;
                private int extraAllianceSkill;

                public TakeoverOrAllianceSettingsResultProcessor(CalculatedResult.SplitWorking.ResultWorking result) : base(result) { }
                /// <summary>
                /// The processor runs only for courses whose complex scoring config has takeover or
                /// alliance settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        // Takeover and Alliances settings
                        return this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings != null;
                    }
                }
                /// <summary>
                /// Resets all per-result state, so it must run before any punch is processed;
                /// region names and item numbers must be unique, since Add throws on a duplicate
                /// key.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.openBandResultComponent = new OpenBandResultComponent();
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.itemLookup = new Dictionary<int, ComplexScoringConfig.TakeoverOrAllianceSettingsTakeoverOrAllianceItem>();
                    this.regionsToItemCount = new Dictionary<string, int>();
                    this.rolesAssigned = new Dictionary<PunchCompetitor, ComplexScoringConfig.TakeoverOrAllianceRoleControl>();
                    this.itemPointsVisited = new List<int>();
                    this.itemPointsWithSupplyLines = new List<int>();
                    this.alliancesMade = new List<int>();
                    this.takeoversMadeWithBonuses = new Dictionary<int, ResultDetailTotal>();
                    this.regionalTakeoversMade = new Dictionary<string, int>();
                    this.regionalBonuses = new Dictionary<string, ResultDetailTotal>();
                    this.baseTakeoverSkill = 0;
                    this.extraTakeoverSkill = 0;
                    this.extraAllianceSkill = 0;
                    // Every region starts at 0 items and 0 takeovers, so the dictionary indexers
                    // below and in ProcessPunch never hit a missing key.
                    foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsRegion region in this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.Region)
                    {
                        // Have everything at 0. Stops exceptions later.
                        // We will increase regionsToItemCount as it comes along.
                        this.regionsToItemCount.Add(region.Name, 0);
                        this.regionalTakeoversMade.Add(region.Name, 0);
                    }

                    // Each item's Region must name a configured region, because the increment
                    // reads the existing entry; e.g. three items in "North" leave
                    // regionsToItemCount["North"] = 3.
                    foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsTakeoverOrAllianceItem item in this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverOrAllianceItem)
                    {
                        // Populate a dictionary for looksups
                        this.itemLookup.Add(item.Number, item);
                        // Count           
                        this.regionsToItemCount[item.Region]++;
                    }
                }
                /// <summary>
                /// Only role controls can be invalid here: a punch by more than one competitor, a
                /// competitor who already has a role, or a role name already held by someone else
                /// each add a note and return true.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    // Multiple roles
                    bool isInvalid = false;
                    if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceRoleControl != null)
                    {
                        if (split.PunchCompetitors.Length > 1)
                        {
                            split.AddNote("More than one dip!");
                            isInvalid = true;
                        }
                        else if (this.rolesAssigned.ContainsKey(split.PunchCompetitors[0]))
                        {
                            split.AddNote("Already got role");
                            isInvalid = true;
                        }
                        else
                        {
                            // Compares by role name across all assigned roles, so two controls
                            // carrying the same role name still count as one role.
                            bool nameAlreadyUsed = false;
                            foreach (ComplexScoringConfig.TakeoverOrAllianceRoleControl role in this.rolesAssigned.Values)
                            {
                                if (role.Name == split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceRoleControl.Name)
                                {
                                    nameAlreadyUsed = true;
                                    break;
                                }
                            }
                            if (nameAlreadyUsed)
                            {
                                split.AddNote("Role already assigned");
                                isInvalid = true;
                            }
                        }
                    }

                    return isInvalid;
                }
                /// <summary>
                /// Handles a valid punch in order: role assignment, extra skill, then item play; an
                /// item punch stops early with a note when already visited, unreachable or lacking
                /// roles.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // Registers the role for the single competitor that IsInvalid has already
                        // checked.
                        if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceRoleControl != null)
                        {
                            this.rolesAssigned.Add(split.PunchCompetitors[0], split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceRoleControl);
                        }
                        // Extra skill controls add to both pools at once and note the new balance.
                        if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceExtraSkillControl != null)
                        {
                            this.extraTakeoverSkill += split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceExtraSkillControl.TakeoverSkill;
                            this.extraAllianceSkill += split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceExtraSkillControl.AllianceSkill;
                            this.AddExtraSkillsBalanceNote(split);
                        }
                        if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl != null)
                        {
                            // Each item can be played once; a repeat punch is noted and does
                            // nothing else.
                            if (this.itemPointsVisited.Contains(split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number))
                            {
                                split.AddNote("Already visited");
                                return;
                            }
                            else
                            {
                                // An item is reachable when flagged PossibleStart or when a
                                // visited item listed it as a neighbour, so play spreads outward
                                // from start items.
                                if (!(this.itemLookup[split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number].PossibleStart || this.itemPointsWithSupplyLines.Contains(split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number)))
                                {
                                    split.AddNote("No supply line");
                                    return;
                                }
                            }
                            // Marking the item visited and opening its neighbours happens before
                            // the pair check, so a punch by one competitor still uses up the item
                            // and extends the supply lines without scoring.
                            this.itemPointsVisited.Add(split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number);
                            foreach (int neighbour in this.itemLookup[split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number].Neighbour)
                            {
                                if (!this.itemPointsWithSupplyLines.Contains(neighbour))
                                {
                                    this.itemPointsWithSupplyLines.Add(neighbour);
                                }
                            }
                            // Only a punch by two or more competitors is scored, and only the
                            // first two are used; both must already hold roles.
                            if (split.PunchCompetitors.Length >= 2)
                            {
                                // Pair
                                if (!(this.rolesAssigned.ContainsKey(split.PunchCompetitors[0]) && this.rolesAssigned.ContainsKey(split.PunchCompetitors[1])))
                                {
                                    split.AddNote("Role(s) not defined");
                                    return;
                                }
                                else
                                {
                                    string region = this.itemLookup[split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number].Region;

                                    // Calculate skill
                                    int skill = 0;
                                    StringBuilder calculation = new StringBuilder();
                                    // For a takeover, skill = base + role level + extra takeover
                                    // skill; for an alliance the base part is left out and extra
                                    // alliance skill is used.
                                    if (!split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly)
                                    {
                                        // Base skill only counts for takeovers
                                        skill += this.baseTakeoverSkill;
                                        calculation.Append(this.baseTakeoverSkill.ToString());
                                        calculation.Append(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.BaseTakeoverSkillLabel ?? string.Empty);
                                        calculation.Append("/");
                                    }
                                    // The first competitor's role supplies the alliance or
                                    // takeover skill; both competitors' Personality values are
                                    // then added.
                                    int roleLevel = split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly ? rolesAssigned[split.PunchCompetitors[0]].AllianceSkill : rolesAssigned[split.PunchCompetitors[0]].TakeoverSkill;
                                    roleLevel +=rolesAssigned[split.PunchCompetitors[0]].Personality + rolesAssigned[split.PunchCompetitors[1]].Personality;
                                    // A pair bonus applies when the first competitor's role lists
                                    // the second's role name, e.g. takeover skill 3 +
                                    // personalities 1 and 2 + pair 1 gives role level 7.
                                    if (this.rolesAssigned[split.PunchCompetitors[0]].PersonalityPair != null)
                                    {
                                        foreach (ComplexScoringConfig.TakeoverOrAllianceRoleControlPersonalityPair pair in this.rolesAssigned[split.PunchCompetitors[0]].PersonalityPair)
                                        {
                                            if (pair.OtherName == this.rolesAssigned[split.PunchCompetitors[1]].Name)
                                            {
                                                roleLevel += pair.Personality;
                                                break;
                                            }
                                        }
                                    }
                                    skill += roleLevel;
                                    calculation.Append(roleLevel.ToString());
                                    calculation.Append(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.RoleLevelLabel ?? string.Empty);
                                    calculation.Append("/");


                                    // With base 2, role level 7 and extra 4, skill is 13 and the
                                    // note reads "2<label>/7<label>/4<label>vs<level>".
                                    int extraSkill = split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly ? this.extraAllianceSkill : this.extraTakeoverSkill;
                                    skill += extraSkill;
                                    calculation.Append(extraSkill.ToString());
                                    calculation.Append(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraSkillLabel ?? string.Empty);
                                    // Check open bands and compare skills
                                    bool openBandFound = false;
                                    // Each required level whose band is open at the punch time is
                                    // tried in turn; a takeover already recorded for this item
                                    // skips all later bands.
                                    foreach (ComplexScoringConfig.TakeoverOrAllianceItemControlRequiredLevel requiredLevel in split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.RequiredLevel)
                                    {
                                        // Only if band is OPEN
                                        if (this.openBandResultComponent.IsOpen(requiredLevel.OpenBand, split.PunchTime(), split.PunchTime()) && !this.takeoversMadeWithBonuses.ContainsKey(split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number))
                                        {
                                            openBandFound = true;
                                            // The team must reach the band's level plus
                                            // SkillLevelToWinBy, e.g. level 10 with margin 2 needs
                                            // skill 12.
                                            int requiredSkill = requiredLevel.Level + this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.SkillLevelToWinBy;
                                            bool improvedSkill = true;
                                            // Once MaxAlliances alliances exist, a further
                                            // alliance attempt is only noted, and the comparison
                                            // is skipped.
                                            if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly && this.alliancesMade.Count >= this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.MaxAlliances)
                                            {
                                                split.AddNote("Already made " + this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.MaxAlliances + " " + this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName);
                                            }
                                            else
                                            {
                                                split.AddNote(calculation.ToString() + "vs" + requiredLevel.Level.ToString());
                                                // Skill equal to the required value succeeds, e.g.
                                                // 12 against 12.
                                                if (skill >= requiredSkill)
                                                {
                                                    ResultDetailTotal bonus = null;
                                                    if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusPenaltyTimeOrPoints != null)
                                                    {
                                                        bonus = this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusPenaltyTimeOrPoints);
                                                    }
                                                    // A successful item with BonusTakeoverSkill raises
                                                    // base skill for later takeovers, whether this item
                                                    // is an alliance or a takeover.
                                                    if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusTakeoverSkill.HasValue)
                                                    {
                                                        // Bonus
                                                        this.baseTakeoverSkill += split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.BonusTakeoverSkill.Value;
                                                    }
                                                    if (split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly)
                                                    {
                                                        // Alliance
                                                        split.AddNote(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName);
                                                        this.alliancesMade.Add(split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number);
                                                    }
                                                    else
                                                    {
                                                        // Takeover
                                                        // Regional takeover
                                                        split.AddNote(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName);
                                                        // Add throws if the same item number is taken twice.
                                                        // Once taken, later open bands for the same punch
                                                        // are skipped.
                                                        this.takeoversMadeWithBonuses.Add(split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.Number, bonus);
                                                        // The region was pre-seeded in InitaliseStorage, so
                                                        // this increment finds the key.
                                                        this.regionalTakeoversMade[region]++;
                                                        // Equality fires once, on the takeover that
                                                        // completes the region, e.g. the third of three
                                                        // items in "North".
                                                        if (this.regionalTakeoversMade[region] == this.regionsToItemCount[region])
                                                        {
                                                            // Add bonus for controlling all takeover points in this region
                                                            ResultDetailTotal adjustment = null;
                                                            // The region's config is found by name; a region
                                                            // without a bonus still gets an entry, with a null
                                                            // adjustment.
                                                            foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsRegion r in this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.Region)
                                                            {
                                                                if (r.Name == region)
                                                                {
                                                                    if (r.BonusPenaltyTimeOrPoints != null)
                                                                    {
                                                                        adjustment = this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, r.BonusPenaltyTimeOrPoints);
                                                                    }
                                                                    break;
                                                                }
                                                            }
                                                            this.regionalBonuses.Add(region, adjustment);
                                                        }
                                                    }

                                                    // A success in the first competitor's own region
                                                    // leaves the extra skill pool untouched.
                                                    if (this.rolesAssigned[split.PunchCompetitors[0]].Region == region)
                                                    {
                                                        // No extra skill spent when in own region
                                                        improvedSkill = false;
                                                    }
                                                }
                                                else
                                                {
                                                    split.AddNote("Insufficient");
                                                }
                                            }
                                            // Extra skill is spent after an insufficient attempt,
                                            // after an alliance refused by the cap, and after a
                                            // success outside the first competitor's region.
                                            if (improvedSkill)
                                            {
                                                // Spend the extra skill used
                                                if (!split.CourseControl.ComplexScoringConfig.TakeoverOrAllianceItemControl.IsAlly)
                                                {
                                                    // The full required skill is taken from the pool,
                                                    // not just the extra part, and the pool is clamped
                                                    // at 0, e.g. pool 5 minus 12 leaves 0.
                                                    this.extraTakeoverSkill -= requiredSkill;
                                                    if (this.extraTakeoverSkill < 0)
                                                    {
                                                        this.extraTakeoverSkill = 0;
                                                    }
                                                }
                                                else
                                                {
                                                    this.extraAllianceSkill -= requiredSkill;
                                                    if (this.extraAllianceSkill < 0)
                                                    {
                                                        this.extraAllianceSkill = 0;
                                                    }
                                                }
                                            }
                                            this.AddExtraSkillsBalanceNote(split);
                                        }
                                    }
                                    // When no required level had an open band, or the item was
                                    // already taken over, the punch is noted as closed.
                                    if (!openBandFound)
                                    {
                                        split.AddNote("Closed");
                                    }
                                }
                            }
                        }
                    }

                }
                /// <summary>
                /// Writes "&lt;ExtraSkillLabel&gt; Balance 5&lt;takeover label&gt; 3&lt;alliance
                /// label&gt;" for pools of 5 and 3, and writes nothing unless all three labels are
                /// set.
                /// </summary>
                private void AddExtraSkillsBalanceNote(SplitWorking split)
                {
                    // Only when all labels are set
                    if (!string.IsNullOrEmpty(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraSkillLabel) && !string.IsNullOrEmpty(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraTakeoverSkillLabel) && !string.IsNullOrEmpty(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraAllianceSkillLabel))
                    {
                        // Build balance
                        StringBuilder extraBalance = new StringBuilder();
                        extraBalance.Append(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraSkillLabel);
                        extraBalance.Append(" Balance ");
                        extraBalance.Append(this.extraTakeoverSkill);
                        extraBalance.Append(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraTakeoverSkillLabel);
                        extraBalance.Append(" ");
                        extraBalance.Append(this.extraAllianceSkill);
                        extraBalance.Append(this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.ExtraAllianceSkillLabel);
                        split.AddNote(extraBalance.ToString());
                    }
                }
                /// <summary>
                /// Runs the base end-of-course step first, then adds a failing adjustment when
                /// takeovers fall short of MinTakeoversToNotFail; alliances do not count toward
                /// this figure.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    SplitWorking.AdjustmentDelegate failedToTakeover = null;
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    if (this.takeoversMadeWithBonuses.Count < this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.MinTakeoversToNotFail)
                    {
                        // The adjustment split is named after TakeoverName; its delegate notes the
                        // takeover count, e.g. "1 - fail", and fails the result through a
                        // ResultDetail on that split.
                        createSplitForAdjustment(this.Result, this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName, false, failedToTakeover ?? (failedToTakeover = (SplitWorking split) =>
                        {
                            split.AddNote(this.takeoversMadeWithBonuses.Count.ToString() + " - fail");
                            new ResultDetail(split, null).Fail();
                        }));
                    }
                }
            }
            #endregion
        }
    }
}
