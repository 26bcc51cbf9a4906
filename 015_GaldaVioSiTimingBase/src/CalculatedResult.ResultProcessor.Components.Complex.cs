/*
 * Applies complex scoring rules to one competitor's result for two game formats, a sports
 * world-ranking game and a multi-round golf game, and declares the state held by a third,
 * construction game. Each processor reacts to punches as they are processed and then adds
 * adjustment splits once all punches are in. Processors register per-entry objects with the
 * result's shared coordinator, keyed by an item number, so entries can be ranked against each
 * other later. Ranking uses ResultHelper with a comparison function and an options object, which
 * calls back into SetPosition to award position-based bonuses. The golf processor keeps round
 * state across ProcessPunch calls, so its punches must arrive in course order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class SportsWorldRankingResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Runs once after every punch has been processed, for each player in the entry's
                /// players collection. A player whose sport is absent from sportsSelected gets a
                /// note-only split; any other player gets range bonuses from their total ranking,
                /// counts toward the minimum requirement and, for sports with a World No1 bonus,
                /// joins that sport's shared ranking. The team penalty for too few ranked players
                /// is added at the end, after every player has been counted.
                /// </summary>
                public override void AfterAllPunches(                GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    // Base processing runs first so that its splits come before the adjustments
                    // added here.
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    // Counts players whose total reaches MinimumRankingPoints; for example, with a
                    // minimum of 50 and totals 60, 40 and 50, the count ends at 2.
                    int gotMinimumForScore = 0;

                    foreach (Player player in players)
                    {
                        // Players whose sport was not selected are noted but get no ranking bonus,
                        // are not counted and are not entered into any sport ranking.
                        if (!sportsSelected.Contains(player.SportName))
                        {
                            createSplitForAdjustment(Result, player.Name, false, split =>
                            {
                                split.AddNote("Not got " + player.SportName);
                            });
                        }
                        else
                        {
                            // The comparison is inclusive, so a total equal to
                            // MinimumRankingPoints counts.
                            if (Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement != null && player.TotalRanking >= Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement.MinimumRankingPoints)
                            {
                                gotMinimumForScore++;
                            }

                            // sportNumber is the zero-based position of the matching sport in the
                            // configured list, and it becomes the coordinator key of that sport's
                            // ranking, so players of the same sport share one SportRanking item.
                            int sportNumber = 0;
                            foreach (SportsWorldRankingSport sportsWorldRankingSport in Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.SportsWorldRankingSport)
                            {
                                if (sportsWorldRankingSport.Name == player.SportName)
                                {
                                    // Stores the detail returned for the range splits so
                                    // ExportColumns can show it as the Ranking Bonus.
                                    player.WorldRankingBonus = bonusPenaltyRangeResultComponent.AddRangeSplits(Result, createSplitForAdjustment, sportsWorldRankingSport.BonusPenaltyRange, player.TotalRanking, player.Name);

                                    if (sportsWorldRankingSport.WorldNo1 != null)
                                    {
                                        // Gets or creates the shared item, so only the first
                                        // player of a sport creates it and later players are added
                                        // to the same one.
                                        SportRanking sportRanking = Result.Coordinator.GetItem<SportRanking>(sportNumber);
                                        if (sportRanking == null)
                                        {
                                            sportRanking = new SportRanking(sportNumber, sportsWorldRankingSport.WorldNo1.BonusPenaltyTimeOrPoints);
                                            Result.Coordinator.AddItem(sportRanking);
                                        }
                                        sportRanking.AddResult(player);
                                    }
                                    // Stops at the first configured sport with this name;
                                    // sportNumber is then not advanced for later entries.
                                    break;
                                }

                                sportNumber++;
                            }
                        }
                    }

                    // With a requirement of 3 players and a count of 2, one split named "Not
                    // enough players ranked" is created carrying the requirement's time or points
                    // bonus or penalty.
                    if (Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement != null && gotMinimumForScore < Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement.MinimumPlayersWithMinRanking)
                    {
                        createSplitForAdjustment(Result, "Not enough players ranked", false, split =>
                        {
                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement.BonusPenaltyTimeOrPoints);
                        });
                    }
                }

                /// <summary>
                /// Adds three column groups for each course control configured as a
                /// player-selection control: the ranking total, the Ranking Bonus detail and the
                /// World No1 detail. When no player's name matches the control's name, the ranking
                /// is an empty string and both details are null, so the columns are still emitted
                /// and line up across entries.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (CourseControl control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl != null)
                        {
                            string rankingString = string.Empty;
                            ResultDetailBase rankingBonus = null;
                            ResultDetailBase world1Bonus = null;

                            foreach (Player player in players)
                            {
                                // Players are matched to a control by name, the same value Player
                                // uses for equality; the first match wins.
                                if (player.Name == control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.Name)
                                {
                                    rankingString = player.TotalRanking.ToString();
                                    rankingBonus = player.WorldRankingBonus;
                                    world1Bonus = player.WorldNo1Bonus;
                                    break;
                                }
                            }
 
                            exportColumns.Add(new ExportColumnString(entry, rankingString, control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.Name));
                            exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, rankingBonus, "Ranking Bonus"));
                            exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, world1Bonus, "World No1"));
                        }
                    }

                    return exportColumns.ToArray();
                }

                /// <summary>
                /// Ranking options that carry the sport's World No1 bonus through ResultHelper to
                /// Player.SetPosition.
                /// </summary>
                private class SportsRankingResultsOptions : ResultsOptionsRanking
                {
                    private BonusPenaltyTimeOrPoints worldNo1Bonus;

                    public SportsRankingResultsOptions(CreateSplitForAdjustmentDelegate createSplitForAdjustment, BonusPenaltyTimeOrPoints worldNo1Bonus) : base(createSplitForAdjustment)
                    {
                        this.worldNo1Bonus = worldNo1Bonus;
                    }

                    public BonusPenaltyTimeOrPoints WorldNo1Bonus
                    {
                        get
                        {
                            return worldNo1Bonus;
                        }
                    }
                }

                /// <summary>
                /// A named player in one sport, with a running ranking total and the bonus details
                /// awarded to them. Equality and hashing use only the name, so two instances with
                /// the same name compare equal whatever their sport or total.
                /// </summary>
                private class Player : ResultComponentCoordinatedBase, IResult<SportsRankingResultsOptions>
                {
                    private string name;
                    private string sportName;
                    private int ranking;
                    private ResultDetailTotal worldRankingBonus;
                    private ResultDetailTotal worldNo1Bonus;

                    /// <summary>
                    /// Reference checks come first so that null operands never reach
                    /// Equals(Player), which would dereference its argument.
                    /// </summary>
                    public static bool operator ==(Player x, Player y)
                    {
                        if (object.ReferenceEquals(x, y))
                        {
                            return true;
                        }
                        else if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
                        {
                            return false;
                        }
                        else
                        {
                            return x.Equals(y);
                        }
                    }

                    public static bool operator !=(Player x, Player y)
                    {
                        return !(x == y);
                    }

                    /// <summary>
                    /// Each player owns its own component, used only to create the World No 1
                    /// split.
                    /// </summary>
                    private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    public Player(SplitWorking.ResultWorking result, string name, string sportName) : base(result)
                    {
                        this.name = name;
                        this.sportName = sportName;
                    }

                    public string Name
                    {
                        get
                        {
                            return name;
                        }
                    }

                    public string SportName
                    {
                        get
                        {
                            return sportName;
                        }
                    }

                    public int TotalRanking
                    {
                        get
                        {
                            return ranking;
                        }
                    }

                    /// <summary>
                    /// The total starts at zero and accumulates every amount passed in; no bounds
                    /// are applied.
                    /// </summary>
                    public void AddRanking(int rankingToAdd)
                    {
                        ranking += rankingToAdd;
                    }

                    public ResultDetailTotal WorldRankingBonus
                    {
                        set
                        {
                            worldRankingBonus = value;
                        }
                        get
                        {
                            return worldRankingBonus;
                        }
                    }

                    public ResultDetailTotal WorldNo1Bonus
                    {
                        get
                        {
                            return worldNo1Bonus;
                        }
                    }

                    /// <summary>
                    /// Called by ResultHelper after sorting; only a position with a result and
                    /// ordinal 1 earns the bonus, and the returned detail is kept for export.
                    /// </summary>
                    public void SetPosition(Position position, SportsRankingResultsOptions resultsOptions)
                    {
                        if (position.GotResult && position.PositionOrdinal == 1)
                        {
                            resultsOptions.CreateSplitForAdjustment(Result, "World No 1", false, split =>
                            {
                                worldNo1Bonus = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, resultsOptions.WorldNo1Bonus);
                            });
                        }
                    }

                    /// <summary>
                    /// Every player is treated as competitive and as having a result, so all of
                    /// them take part in the sport ranking.
                    /// </summary>
                    public bool AreNonCompetitive(SportsRankingResultsOptions resultsOptions)
                    {
                        return false;
                    }

                    public bool NoResult(SportsRankingResultsOptions resultsOptions)
                    {
                        return false;
                    }

                    /// <summary>
                    /// Non-Player objects fall back to the base comparison; a Player argument is
                    /// never null here because the is-check fails for null.
                    /// </summary>
                    public override bool Equals(object obj)
                    {
                        if (obj is Player)
                        {
                            return Equals(obj as Player);
                        }
                        else
                        {
                            return base.Equals(obj);
                        }
                    }

                    public bool Equals(Player other)
                    {
                        return name == other.name;
                    }

                    public override int GetHashCode()
                    {
                        return name.GetHashCode();
                    }
                }

                /// <summary>
                /// Coordinator item grouping the players of one sport, keyed by that sport's
                /// position in the configured list.
                /// </summary>
                private class SportRanking : ResultCoordinator.ResultCoordinatorItemBase<Player>
                {
                    private BonusPenaltyTimeOrPoints worldNo1Bonus;

                    public SportRanking(int sportNumber, BonusPenaltyTimeOrPoints worldNo1Bonus) : base(sportNumber)
                    {
                        this.worldNo1Bonus = worldNo1Bonus;
                    }

                    /// <summary>
                    /// Sorts all players registered for this sport and assigns positions, handing
                    /// the World No1 bonus to SetPosition through the options.
                    /// </summary>
                    protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, Player[] results)
                    {
                        new ResultHelper<Player, SportsRankingResultsOptions>(ComparePlayers, new SportsRankingResultsOptions(createSplitForAdjustment, worldNo1Bonus)).SortAndSetPositions(results);
                    }

                    /// <summary>
                    /// Higher totals sort first because the comparison is negated: for totals 120
                    /// and 80, CompareTo gives a positive value, which becomes negative, so the 120
                    /// player ranks ahead. compareForEquals is not used.
                    /// </summary>
                    private static int ComparePlayers(Player x, Player y, SportsRankingResultsOptions resultsOptions, bool compareForEquals)
                    {
                        return -x.TotalRanking.CompareTo(y.TotalRanking);
                    }
                }
            }

            /// <summary>
            /// Scores a golf format in which each round runs from a start control to a finish
            /// control through a configured number of hole controls. Round times are recorded per
            /// round, incomplete rounds are filled with a sentinel time, and the coordinator ranks
            /// entries per round and then overall.
            /// </summary>
            private class GolfRankingProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Sentinel time recorded for a round that was never completed; times at or above
                /// it are treated as having no result for ranking and export.
                /// </summary>
                static readonly TimeSpan IncompleteTime = TimeSpan.FromDays(7);
                /// <summary>
                /// Coordinator key shared by every golf EntryResult.
                /// </summary>
                private const int GolfRankingNumber = 0;

                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private TimeLimitBonusOrPenaltyResultComponent timeLimitPenaltyComponent;
                private Dictionary<int, GolfRankingSettingsRound> roundLookup;

                /// <summary>
                /// Round state carried between ProcessPunch calls: a start punch sets all three,
                /// and a valid finish punch clears them.
                /// </summary>
                private int? roundInProgress;
                private TimeSpan? roundStartTime;
                private List<CourseControl> roundHolesVisited;


                private EntryResult entryResult;

                public GolfRankingProcessor(SplitWorking.ResultWorking result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings != null;
                    }
                }

                /// <summary>
                /// Builds the round lookup from configuration; Dictionary.Add throws if two rounds
                /// share a RoundNumber.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    timeLimitPenaltyComponent = new TimeLimitBonusOrPenaltyResultComponent();

                    roundLookup = new Dictionary<int, GolfRankingSettingsRound>();
                    foreach (GolfRankingSettingsRound round in Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.Round)
                    {
                        roundLookup.Add(round.RoundNumber, round);
                    }

                    roundHolesVisited = new List<CourseControl>();

                    // Creating the EntryResult also registers it with the shared golf coordinator
                    // item.
                    entryResult = new EntryResult(Result);
                }

                /// <summary>
                /// Only finish controls can be rejected by this processor, and the checks run in
                /// order, so only the first failing reason is noted. A finish is valid only when
                /// its round has not already been recorded, a start time exists, the finish has a
                /// punch time, it belongs to the round in progress and the number of distinct holes
                /// visited equals the round's Holes setting.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool invalid = false;
                     
                    if (split.CourseControl.ComplexScoringConfig.GolfRoundStartFinishControl != null && split.CourseControl.ComplexScoringConfig.GolfRoundStartFinishControl.IsFinish)
                    {
                        invalid = true;
 
                        if (entryResult.CompletedRound(split.CourseControl.ComplexScoringConfig.GolfRoundStartFinishControl.RoundNumber))
                        {
                            split.AddNote("Round previously finished");
                        }
                        else if (!roundStartTime.HasValue)
                        {
                            split.AddNote("Not started");
                        }
                        else if (split.PunchTime(MinOrMax.Max) == null)
                        {
                            split.AddNote("No finish time");
                        }
                        else if (roundInProgress.Value != split.CourseControl.ComplexScoringConfig.GolfRoundStartFinishControl.RoundNumber)
                        {
                            split.AddNote("Wrong round!");
                        }
                        else if (roundHolesVisited.Count != roundLookup[roundInProgress.Value].Holes)
                        {
                            split.AddNote("Only " + roundHolesVisited.Count + "!");
                        }
                        else
                        {
                            invalid = false;
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Only splits that passed IsInvalid change the round state. A start control begins
                /// or restarts a round, clearing any holes collected so far; a finish control
                /// records the round time and resets the state; hole controls are collected once
                /// each while a round is under way.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.GolfRoundStartFinishControl != null)
                        {
                            if (!split.CourseControl.ComplexScoringConfig.GolfRoundStartFinishControl.IsFinish)
                            {
                                roundInProgress = split.CourseControl.ComplexScoringConfig.GolfRoundStartFinishControl.RoundNumber;
                                // The earliest punch time at the start control is the round start,
                                // and the latest punch time at the finish is its end.
                                roundStartTime = split.PunchTime(MinOrMax.Min);
                                roundHolesVisited.Clear();
                            }
                            else
                            {                                 
                                // Both values are present here because IsInvalid rejected finishes
                                // without a start time or finish time; a start at 10:00:00 and a
                                // finish at 10:42:30 give 42:30.
                                TimeSpan timeTaken = split.PunchTime(MinOrMax.Max).Value - roundStartTime.Value;
                                TimeSpan? timeLimit = roundLookup[roundInProgress.Value].TimeLimit;

                                // The time-limit adjustment is applied only when the round has
                                // both a limit and a bonus or penalty rule.
                                if (timeLimit.HasValue && roundLookup[roundInProgress.Value].TimeLimitBonusOrPenalty != null)
                                {
                                    timeLimitPenaltyComponent.ApplyBonusesOrPenalties(split, roundLookup[roundInProgress.Value].TimeLimitBonusOrPenalty, timeTaken, roundLookup[roundInProgress.Value].TimeLimit.Value);
                                }

                                if (roundLookup[roundInProgress.Value].RankingBonus != null)
                                {
                                    // Only a note is added here; the round's speed bonus is
                                    // awarded by the coordinator when rounds are ranked.
                                    split.AddNote("Ranked later");
                                }

                                // Recording the time is what makes CompletedRound true, so a
                                // second finish for this round is rejected by IsInvalid.
                                entryResult.AddTimeTaken(roundInProgress.Value, timeTaken);


                                roundInProgress = null;
                                roundStartTime = null;
                                roundHolesVisited.Clear();
                            }
                        }

                        // A hole punched twice in the same round is counted once, because the list
                        // is checked before adding.
                        if (split.CourseControl.ComplexScoringConfig.GolfHoleControl != null && !roundHolesVisited.Contains(split.CourseControl))
                        {
                            roundHolesVisited.Add(split.CourseControl);
                        }
                    }
                }

                /// <summary>
                /// Gives every configured round a recorded time, so later comparisons and exports
                /// can index roundTimeTakens by round number without a missing key. Rounds not
                /// completed get an adjustment split, with a penalty only if the round defines one,
                /// and the seven-day sentinel time. The final score is then read from the split
                /// total for the configured points set.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    foreach (GolfRankingSettingsRound round in Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.Round)
                    {
                        if (!entryResult.CompletedRound(round.RoundNumber))
                        {
                            createSplitForAdjustment(Result, "Not completed round " + round.RoundNumber, false, split =>
                            {
                                if (round.Incomplete != null)
                                {
                                    bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, round.Incomplete.BonusPenaltyTimeOrPoints);
                                }
                            });

                            // The sentinel goes in after the check, so a round is never added
                            // twice.
                            entryResult.AddTimeTaken(round.RoundNumber, IncompleteTime);
                        }
                    }

                    // A null points total is stored as a score of 0.
                    entryResult.FinalScore = getSplitTotal().ResultDetailTotals.GetPointsTotal(Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.PointsSetNumber) ?? 0;
                }

                /// <summary>
                /// Appends a round-time and a round-bonus group for each configured round, in
                /// configuration order.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (GolfRankingSettingsRound round in Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.Round)
                    {
                        exportColumns.AddRange(entryResult.ExportColumns(entry, round.RoundNumber));
                    }

                    return exportColumns.ToArray();
                }

                /// <summary>
                /// Ranking options naming the round being ranked; a null Round means the overall
                /// leaderboard.
                /// </summary>
                private class EntryResultsOptions : ResultsOptionsRanking
                {
                    private GolfRankingSettingsRound round;

                    public EntryResultsOptions(CreateSplitForAdjustmentDelegate createSplitForAdjustment, GolfRankingSettingsRound round) : base(createSplitForAdjustment)
                    {
                        this.round = round;
                    }

                    public GolfRankingSettingsRound Round
                    {
                        get
                        {
                            return round;
                        }
                    }
                }

                /// <summary>
                /// One entry's golf record: each round's time taken, the speed bonus awarded per
                /// round and the final score. The same instance is ranked once for each round and
                /// once overall by the shared coordinator item.
                /// </summary>
                private class EntryResult : ResultComponentCoordinatedBase, IResult<EntryResultsOptions>
                {
                    private Dictionary<int, TimeSpan> roundTimeTakens = new Dictionary<int, TimeSpan>();
                    private Dictionary<int, ResultDetailTotal> roundBonuses = new Dictionary<int, ResultDetailTotal>();
                    private decimal finalScore;

                    private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();

                    public EntryResult(SplitWorking.ResultWorking result) : base(result)
                    {
                        // The first EntryResult created against a coordinator creates the item
                        // with the configured rounds; later ones join it.
                        GolfRankingCoordinatorItem golfRankingResult = result.Coordinator.GetItem<GolfRankingCoordinatorItem>(GolfRankingNumber);
                        if (golfRankingResult == null)
                        {
                            golfRankingResult = new GolfRankingCoordinatorItem(result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.Round);
                            result.Coordinator.AddItem(golfRankingResult);
                        }
                        golfRankingResult.AddResult(this);
                    }

                    public decimal FinalScore
                    {
                       set
                        {
                            finalScore = value;
                        }
                        get
                        {
                            return finalScore;
                        }
                    }

                    /// <summary>
                    /// For a round, entries are compared on that round's time. Overall, FinalScore
                    /// is compared ascending and then reversed when lowest points do not win; for
                    /// example, with highest winning, 30 against 25 gives a positive CompareTo that
                    /// is negated, so 30 ranks first. Equal scores fall back to comparing summed
                    /// round times.
                    /// </summary>
                    private static int CompareResults(EntryResult x, EntryResult y, EntryResultsOptions resultsOptions, bool compareForEquals)
                    {
                        if (resultsOptions.Round != null)
                        {
                            // Indexes directly by round number, which relies on AfterAllPunches
                            // having recorded a time for every round.
                            return CommonFunctions.CompareTimes(x.roundTimeTakens[resultsOptions.Round.RoundNumber], y.roundTimeTakens[resultsOptions.Round.RoundNumber]);
                        }
                        else
                        {
                            int compareResult = x.FinalScore.CompareTo(y.FinalScore);
                            if (!x.Result.CourseVariant.Course.LowestPointsWins(x.Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.PointsSetNumber))
                            {
                                compareResult = -compareResult;
                            }
                            if (compareResult == 0)
                            {
                                TimeSpan xTimeTaken = TimeSpan.Zero;
                                TimeSpan yTimeTaken = TimeSpan.Zero;
                                // Incomplete rounds add their seven-day sentinel to the sum.
                                foreach (GolfRankingSettingsRound round in x.Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.Round)
                                {
                                    xTimeTaken += x.roundTimeTakens[round.RoundNumber];
                                    yTimeTaken += y.roundTimeTakens[round.RoundNumber];
                                }
                                compareResult = CommonFunctions.CompareTimes(xTimeTaken, yTimeTaken);
                            }
                            return compareResult;
                        }

                    }

                    public bool CompletedRound(int roundNumber)
                    {
                        return roundTimeTakens.ContainsKey(roundNumber);
                    }

                    /// <summary>
                    /// Dictionary.Add throws if the round already has a time.
                    /// </summary>
                    public void AddTimeTaken(int roundNumber, TimeSpan timeTaken)
                    {
                        roundTimeTakens.Add(roundNumber, timeTaken);
                    }

                    /// <summary>
                    /// Only positions with a result earn a bonus. The overall leaderboard bonus
                    /// return value is not kept, while each round's speed bonus detail is stored
                    /// for that round's export column.
                    /// </summary>
                    public void SetPosition(Position position, EntryResultsOptions resultsOptions)
                    {
                        if (position.GotResult)
                        {
                            if (resultsOptions.Round == null)
                            {
                                rankingBonusResultComponent.AddRankingBonusSplits(Result, resultsOptions.CreateSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.GolfRankingSettings.RankingBonus, "Leaderboard Bonus", position);
                            }
                            else
                            {
                                roundBonuses.Add(resultsOptions.Round.RoundNumber, rankingBonusResultComponent.AddRankingBonusSplits(Result, resultsOptions.CreateSplitForAdjustment, resultsOptions.Round.RankingBonus, "Round " + resultsOptions.Round.RoundNumber + " Speed Bonus", position));
                            }
                        }
                    }

                    public bool AreNonCompetitive(EntryResultsOptions resultsOptions)
                    {
                        return false;
                    }

                    /// <summary>
                    /// An entry has no result in a round ranking when that round's time is missing
                    /// or is the incomplete sentinel; in the overall ranking it always has a
                    /// result.
                    /// </summary>
                    public bool NoResult(EntryResultsOptions resultsOptions)
                    {
                        return resultsOptions.Round != null && (!roundTimeTakens.ContainsKey(resultsOptions.Round.RoundNumber) || roundTimeTakens[resultsOptions.Round.RoundNumber] >= IncompleteTime);
                    }

                    public ExportColumn[] ExportColumns(EntryEvent entry, int roundNumber)
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>();
                        // The sentinel time is exported as a null elapsed time, and a round with
                        // no stored bonus exports a null detail.
                        exportColumns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, roundTimeTakens[roundNumber] < IncompleteTime ? (TimeSpan?)roundTimeTakens[roundNumber] : null, "Round Time" + roundNumber));
                        exportColumns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, roundBonuses.ContainsKey(roundNumber) ? roundBonuses[roundNumber] : null, "Round Bonus" + roundNumber));
                        return exportColumns.ToArray();
                    }

                    private class GolfRankingCoordinatorItem : ResultCoordinator.ResultCoordinatorItemBase<EntryResult>
                    {
                        private GolfRankingSettingsRound[] rounds;
                        public GolfRankingCoordinatorItem(GolfRankingSettingsRound[] rounds) : base(GolfRankingNumber)
                        {
                            this.rounds = rounds;
                        }

                        /// <summary>
                        /// Ranks every registered entry once per configured round, in configuration
                        /// order, and then once overall with a null round. The overall pass
                        /// compares FinalScore as stored by AfterAllPunches.
                        /// </summary>
                        protected override void Coordinate(CreateSplitForAdjustmentDelegate createSplitForAdjustment, EntryResult[] results)
                        {
                            foreach (GolfRankingSettingsRound round in rounds)
                            {
                                new ResultHelper<EntryResult, EntryResultsOptions>(EntryResult.CompareResults, new EntryResultsOptions(createSplitForAdjustment, round)).SortAndSetPositions(results);
                            }
                            new ResultHelper<EntryResult, EntryResultsOptions>(EntryResult.CompareResults, new EntryResultsOptions(createSplitForAdjustment, null)).SortAndSetPositions(results);
                        }
                    }
                }
            }

            private partial class ConstructionResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// These dictionaries have no initializers, so each stays null until assigned.
                /// </summary>
                private Dictionary<string, ConstructionEconomicFactor> economicFactors;
                private Dictionary<string, ConstructionProjectTracker> currentProjects;
                private Dictionary<string, ConstructionProjectTracker> completedProjects;
                private bool awardAwarded;
                private TimeSpan awardBonus;
            }
        }
    }
}
