/*
 * Applies course-specific scoring rules to one team's punches for four puzzle formats: treasure
 * ship, treasure escape zones, a sports world-ranking game and golf rounds. Each processor reports
 * through ProcessorApplies whether its settings block is configured. It rebuilds its state in
 * InitaliseStorage, screens punches in IsInvalid, updates state in ProcessPunch and adds summary
 * lines in AfterAllPunches. ExportColumns appends its own columns to the base columns. Rankings
 * across teams go through items stored on Result.coordinator under a type and number, so every
 * team's processor adds to the same SportRanking or GolfRankingCoordinatorItem. Those items later
 * sort the collected entries and call back SetPosition, which adds bonus lines to the owning
 * team's result.
 */
using GaldaVio;
using GaldaVio.Base;
using GaldaVio.NorvoLor.ComplexScoringConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.NorvoLor
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class TreasureShipResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Appends the treasure ship columns after the base ones, in this order: the team's
                /// allegiance nation, one column per nationTotals key, the at-war bonus total, the
                /// amount spent on ships, and a detail column for own-nation attack penalties.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        var retVal = new List<ExportColumn>(base.ExportColumns);

                        // The column header is the configured allegiance word, not a fixed text; a
                        // team with no allegiance exports an empty cell.
                        retVal.Add(new ExportColumnString(Result.entryConcrete, allegiance != null ? allegiance.Nation: string.Empty, this.Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord));
                        // The nation name is both the column header and the dictionary key, so the
                        // column count follows how many nations this team has totals for.
                        foreach (var nation in nationTotals.Keys)
                            retVal.Add(new ExportColumnString(Result.entryConcrete, nationTotals[nation].ToString(), nation));

                        retVal.Add(new ExportColumnString(Result.entryConcrete, atWarBonusTotal.ToString(), "Total At War"));
                        retVal.Add(new ExportColumnString(Result.entryConcrete, spentOnShips.ToString(), "Spent on Ships"));
                        // Wraps the collected own-nation penalty details in a ResultDetailTotal so
                        // they export as a single combined detail column.
                        retVal.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, new ResultDetailTotal(Result, attackOwnPenaltyTotal.ToArray()), "Shoot own nation", false));
                        
                        return retVal.ToArray();
                    }
                }
            }

            /// <summary>
            /// Checks that zoned controls are visited in ascending zone order (1, 2, 3 …) and
            /// penalises reaching the finish without having completed the full sequence. This
            /// processor uses the older base, whose ProcessPunch returns a bool.
            /// </summary>
            private class TreasureEscapeResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Highest zone reached in an unbroken sequence; it starts at the default 0, so the
                /// first zone control must be zone 1 to count.
                /// </summary>
                private int lastZone;

                public TreasureEscapeResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return this.Result.course.ComplexScoringConfig.TreasureEscapeSettings != null; }
                }

                /// <summary>
                /// Example: zones punched 1, 2, 2, 3 leave lastZone at 3, and the repeated 2 gets
                /// "Same order". Zones 1, 3 give "Incorrect order" on the 3 and drop lastZone to 0,
                /// so the sequence must restart from zone 1. Invalid punches change nothing.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        // check zone order
                        if (punch.Control.ComplexScoringConfig.TreasureEscapeCheck != null)
                        {
                            // Only the zone directly after the current one advances the sequence;
                            // skipping ahead or going back breaks it.
                            if (punch.Control.ComplexScoringConfig.TreasureEscapeCheck.Zone == lastZone + 1)
                                lastZone = punch.Control.ComplexScoringConfig.TreasureEscapeCheck.Zone;
                            else if (punch.Control.ComplexScoringConfig.TreasureEscapeCheck.Zone == lastZone)
                                line.AddNote("Same order");
                            else
                            {
                                line.AddNote("Incorrect order");
                                // Resetting to 0 means a wrong zone cancels all progress so far,
                                // not just that punch.
                                lastZone = 0;
                            }
                        }

                        // check finished in correct order
                        if (punch.Control.ComplexScoringConfig.FinishControl != null)
                        {
                            // Example: with NumberOfZones 4 and lastZone 3 at the finish control,
                            // the out-of-order penalty time is added and the line gets "Out of
                            // order". Zones punched after the finish are not rechecked here.
                            if (this.lastZone != this.Result.course.ComplexScoringConfig.TreasureEscapeSettings.NumberOfZones)
                            {
                                var penaltyDetail = new ResultDetail(this.Result, line);
                                penaltyDetail.AddPenaltyTime(this.Result.course.ComplexScoringConfig.TreasureEscapeSettings.OutOfOrderPenalty);
                                line.AddNote("Out of order");
                            }
                        }
                    }
                    // Returns false for every punch, including ones that received a note or a
                    // penalty.
                    return false;
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        var retVal = new List<ExportColumn>(base.ExportColumns);

                        // Reports "1" only if the final lastZone equals NumberOfZones, otherwise
                        // "0". The value is read at export time, so it reflects the state after
                        // all punches, including any reset by a late wrong zone.
                        retVal.Add(new ExportColumnString(Result.entryConcrete, this.lastZone != this.Result.course.ComplexScoringConfig.TreasureEscapeSettings.NumberOfZones ? "0" : "1", "Correct?"));

                        return retVal.ToArray();
                    }
                }
            }

            /// <summary>
            /// Teams punch controls to pick sports and players, and add-ranking controls to award
            /// ranking points to their picked players. After all punches, each player whose sport
            /// was picked gets a range bonus and may enter a cross-team "World No 1" ranking for
            /// that sport.
            /// </summary>
            private class SportsWorldRankingResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Holds the range bonus details awarded per player in AfterAllPunches.
                /// </summary>
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Names of picked sports, in the order they were picked, without duplicates.
                /// </summary>
                List<string> sportsSelected;
                /// <summary>
                /// Picked players in the order they were picked; Player equality is by name only,
                /// so the same name cannot appear twice even under a different sport.
                /// </summary>
                List<Player> players;
                /// <summary>
                /// Becomes true at the first valid bonus-multiplier punch and stays true, so every
                /// later add-ranking punch is multiplied.
                /// </summary>
                bool gotBonusMultiplier;

                public SportsWorldRankingResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return this.Result.course.ComplexScoringConfig.SportsWorldRankingSettings != null; }
                }

                /// <summary>
                /// Must run before any punch is processed, because every list and flag used by the
                /// other methods is created or cleared here.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.sportsSelected = new List<string>();
                    this.players = new List<Player>();
                    this.gotBonusMultiplier = false;
                }

                /// <summary>
                /// Runs before ProcessPunch, so the counts reflect only earlier valid punches.
                /// Example: with MaxSports 3 and 3 sports held, a fourth sport punch is invalid.
                /// Because the limit is checked before the duplicate check in ProcessPunch,
                /// re-punching an already held sport at the limit is also marked invalid.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool isInvalid = false;

                    // check not got max sports already
                    if (punch.Control.ComplexScoringConfig.SportsWorldRankingSportSelectionControl != null
                        && sportsSelected.Count >= Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MaxSports)
                    {
                        line.AddNote("Already got " + Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MaxSports.ToString() + " sports");
                        isInvalid = true;
                    }

                    // check not got max players already
                    if (punch.Control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl != null)
                    {
                        // When NeedSportBeforePlayer is set, a player whose sport is not yet
                        // picked is rejected. Because of the else-if, the player limit is only
                        // tested when the sport check passes, so a punch gets at most one of these
                        // two notes.
                        if (Result.course.ComplexScoringConfig.SportsWorldRankingSettings.NeedSportBeforePlayer
                            && !sportsSelected.Contains(punch.Control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.SportName))
                        {
                            line.AddNote("Not selected " + punch.Control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.SportName);
                            isInvalid = true;
                        }
                        else if (players.Count >= Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MaxPlayers)
                        {
                            line.AddNote("Already got " + Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MaxPlayers.ToString() + " players");
                            isInvalid = true;
                        }
                    }

                    return isInvalid;
                }

                /// <summary>
                /// Invalid punches leave all state untouched. The checks below are independent, so
                /// one control configured for several roles runs all of them in this order.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.SportsWorldRankingSportSelectionControl != null)
                        {
                            // A repeated sport only gets the note "Already got" and is not counted
                            // again.
                            if (!sportsSelected.Contains(punch.Control.ComplexScoringConfig.SportsWorldRankingSportSelectionControl.SportName))
                                sportsSelected.Add(punch.Control.ComplexScoringConfig.SportsWorldRankingSportSelectionControl.SportName);
                            else
                                line.AddNote("Already got");
                        }

                        if (punch.Control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl != null)
                        {
                            // A new Player is built for each punch. Contains uses name equality,
                            // so a repeat punch of the same player name is detected even though
                            // this is a different object.
                            var player = new Player(Result, punch.Control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.Name, punch.Control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.SportName);
                            if (!players.Contains(player))
                                players.Add(player);
                            else
                                line.AddNote("Already got");
                        }

                        if (punch.Control.ComplexScoringConfig.SportsWorldRankingBonusMultiplierControl != null)
                        {
                            this.gotBonusMultiplier = true;
                        }

                        if (punch.Control.ComplexScoringConfig.SportsWorldRankingAddRankingControl != null)
                        {
                            // The multiplier comes from this add-ranking control's own
                            // configuration; the earlier bonus-multiplier punch only switches it
                            // on.
                            decimal? bonusMultiplier = null;
                            if (this.gotBonusMultiplier)
                                bonusMultiplier = punch.Control.ComplexScoringConfig.SportsWorldRankingAddRankingControl.BonusMultiplier;

                            // Points are handed out in the order players were picked, skipping
                            // players whose sport is not picked. Example: Player = [10, 5] with
                            // multiplier 1.5 and players A (sport picked), B (not picked), C
                            // (picked) gives A 15, C 8 and the note "15/8".
                            List<string> pointsGot = new List<string>();
                            int playerCount = 0;
                            foreach (var player in players)
                            {
                                if (sportsSelected.Contains(player.SportName))
                                {
                                    // playerCount indexes the control's Player array by eligible
                                    // player, not by position in the players list.
                                    int pointsToAdd = punch.Control.ComplexScoringConfig.SportsWorldRankingAddRankingControl.Player[playerCount];
                                    if (bonusMultiplier.HasValue)
                                        pointsToAdd = (int)Math.Round(pointsToAdd * bonusMultiplier.Value);
                                    player.AddRanking(pointsToAdd);
                                    pointsGot.Add(pointsToAdd.ToString());
                                    playerCount++;
                                    // Stops once every entry of the array is used; if there are
                                    // fewer eligible players than entries, the remaining entries
                                    // are never awarded.
                                    if (playerCount >= punch.Control.ComplexScoringConfig.SportsWorldRankingAddRankingControl.Player.Length)
                                        break;
                                }
                            }

                            // Gives an empty note if no player was eligible.
                            line.AddNote(string.Join("/", pointsGot.ToArray()));
                        }
                    }
                }

                /// <summary>
                /// Turns the collected picks into result lines once all punches are in. Players are
                /// handled in pick order and added to the shared sport rankings, so this must run
                /// before the coordinator ranks them.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();

                    int playersWithMinRanking = 0;

                    foreach (var player in players)
                    {
                        // A player whose sport was never picked gets a line "Not got <sport>" and
                        // receives no range bonus and no World No 1 entry.
                        if (!sportsSelected.Contains(player.SportName))
                        {
                            var line = new ResultLine(Result, null, false);
                            line.DescriptionForNoPunch = player.Name;
                            line.AddNote("Not got " + player.SportName);
                            Result.AddLine(line);
                        }
                        else
                        {
                            // Only players with a picked sport can count toward the minimum
                            // requirement.
                            if (Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement != null)
                            {
                                if (player.TotalRanking >= Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement.MinimumRankingPoints)
                                    playersWithMinRanking++;
                            }

                            // sportNumber is the sport's index in the configured sport list. It is
                            // used as the coordinator key, so every team's players of the same
                            // sport meet in one SportRanking.
                            int sportNumber = 0;
                            foreach (var s in Result.course.ComplexScoringConfig.SportsWorldRankingSettings.SportsWorldRankingSport)
                            {
                                if (s.Name == player.SportName)
                                {
                                    // The range bonus is chosen from this sport's ranges using the
                                    // player's total ranking, and is kept on the player for
                                    // export.
                                    player.WorldRankingBonus = this.bonusPenaltyRangeResultComponent.AddRangeResultLines(Result, s.BonusPenaltyRange, player.TotalRanking, player.Name);
                                    // Without a WorldNo1 setting the sport has no cross-team
                                    // ranking, so the loop stops after the range bonus.
                                    if (s.WorldNo1 == null)
                                        break;
                                    // The first team to reach this sport creates the shared
                                    // ranking with that sport's World No 1 bonus; later teams
                                    // reuse it and only add their player.
                                    var sporting = Result.coordinator.GetItem<SportRanking>(sportNumber);
                                    if (sporting == null)
                                    {
                                        sporting = new SportRanking(sportNumber, s.WorldNo1.BonusPenaltyTimeOrPoints);
                                        Result.coordinator.AddItem(sporting);
                                    }
                                    sporting.AddPlayer(player);
                                    break;
                                }
                                sportNumber++;
                            }
                        }
                    }

                    // Example: MinimumPlayersWithMinRanking 2 with only one player at or above
                    // MinimumRankingPoints adds a "Not enough players ranked" line carrying the
                    // configured bonus or penalty.
                    if (Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement != null &&
                        playersWithMinRanking < Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement.MinimumPlayersWithMinRanking)
                    {
                        var line = new ResultLine(Result, null, false);
                        line.DescriptionForNoPunch = "Not enough players ranked";
                        this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, null, Result.course.ComplexScoringConfig.SportsWorldRankingSettings.MinimumRequirement.BonusPenaltyTimeOrPoints, null);
                        Result.AddLine(line);
                    }
                }

                /// <summary>
                /// Adds three columns for each player-selection control on the course's
                /// OnlyVariant, in course order: total ranking, ranking bonus and World No 1 bonus.
                /// Every team therefore gets the same layout, with an empty text or null detail for
                /// players it did not pick.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        var retVal = new List<ExportColumn>(base.ExportColumns);

                        foreach (var control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl != null)
                            {
                                string totalRanking = string.Empty;
                                ResultDetailBase worldRankingBonus = null;
                                ResultDetailBase worldNo1Bonus = null;
                                foreach (var player in players)
                                {
                                    // Matches on the player name only, so the first picked player
                                    // with that name supplies the values.
                                    if (player.Name == control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.Name)
                                    {
                                        totalRanking = player.TotalRanking.ToString();
                                        worldRankingBonus = player.WorldRankingBonus;
                                        worldNo1Bonus = player.WorldNo1Bonus;
                                        break;
                                    }
                                }

                                retVal.Add(new ExportColumnString(Result.entryConcrete, totalRanking, control.ComplexScoringConfig.SportsWorldRankingPlayerSelectionControl.Name));
                                retVal.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, worldRankingBonus, "Ranking Bonus", false));
                                retVal.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete, worldNo1Bonus, "World No1", false));
                            }
                        }

                        return retVal.ToArray();
                    }
                }

                /// <summary>
                /// Carries the sport's World No 1 bonus from SportRanking to each player's
                /// SetPosition.
                /// </summary>
                private class SportsRankingResultsOptions : IResultsOptions
                {
                    private BonusPenaltyTimeOrPoints worldNo1Bonus;

                    public SportsRankingResultsOptions(BonusPenaltyTimeOrPoints worldNo1Bonus)
                    {
                        this.worldNo1Bonus = worldNo1Bonus;
                    }

                    public BonusPenaltyTimeOrPoints WorldNo1Bonus
                    {
                        get { return worldNo1Bonus; }
                    }
                }

                /// <summary>
                /// One picked player of one team. It accumulates ranking points and acts as the
                /// ranked item in its sport's cross-team SportRanking.
                /// </summary>
                private class Player : IResult<SportsRankingResultsOptions>
                {
                    private ComplexScoringResult result;
                    private string name;
                    private string sportName;

                    private int ranking;

                    private ResultDetailTotal worldRankingBonus;
                    private ResultDetailTotal worldNo1Bonus;

                    /// <summary>
                    /// Identical references, including both null, are equal; exactly one null is
                    /// unequal; otherwise the names are compared.
                    /// </summary>
                    public static bool operator ==(Player x, Player y)
                    {
                        if (ReferenceEquals(x, y))
                            return true;
                        else if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                            return false;
                        return (x.Equals(y));
                    }

                    public static bool operator !=(Player x, Player y)
                    {
                        return !(x == y);
                    }

                    /// <summary>
                    /// Each player has its own component, used only for the World No 1 line.
                    /// </summary>
                    private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    /// <summary>
                    /// The ranking starts at 0 and only grows through AddRanking.
                    /// </summary>
                    public Player(ComplexScoringResult result, string name, string sportName)
                    {
                        this.result = result; ;
                        this.name = name;
                        this.sportName = sportName;
                    }

                    public string Name
                    {
                        get { return name; }
                    }

                    public string SportName
                    {
                        get { return sportName; }
                    }

                    public int TotalRanking
                    {
                        get { return ranking; }
                    }

                    public void AddRanking(int rankingToAdd)
                    {
                        this.ranking += rankingToAdd;
                    }

                    public ResultDetailTotal WorldRankingBonus
                    {
                        get { return worldRankingBonus; }
                        set { worldRankingBonus = value; }
                    }

                    public ResultDetailTotal WorldNo1Bonus
                    {
                        get { return worldNo1Bonus; }
                    }

                    /// <summary>
                    /// Only a player placed first in its sport's ranking gets a "World No 1" line.
                    /// The line is added to this player's own team result, and the resulting detail
                    /// is kept for export.
                    /// </summary>
                    public void SetPosition(Position position, SportsRankingResultsOptions resultsOptions)
                    {
                        if (position.GotResult && position.PositionOrdinal == 1)
                        {
                            var line = new ResultLine(result, null, false);
                            line.DescriptionForNoPunch = "World No 1";
                            this.worldNo1Bonus = this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(result, line, null, resultsOptions.WorldNo1Bonus, null);
                            result.AddLine(line);
                        }
                    }

                    /// <summary>
                    /// Every player counts as competitive and as having a result, so all collected
                    /// players are ranked.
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
                    /// Any other object type falls back to the base reference equality.
                    /// </summary>
                    public override bool Equals(object obj)
                    {
                        if (obj is Player)
                            return this.Equals(obj as Player);
                        return base.Equals(obj);
                    }

                    /// <summary>
                    /// Compares names only; the sport name is ignored.
                    /// </summary>
                    public bool Equals(Player other)
                    {
                        return this.name == other.name;
                    }

                    /// <summary>
                    /// Hashes the name to stay consistent with name-based equality.
                    /// </summary>
                    public override int GetHashCode()
                    {
                        return name.GetHashCode();
                    }
                }

                /// <summary>
                /// Shared per sport across all teams. It gathers players whose sport has a WorldNo1
                /// setting and ranks them by total ranking.
                /// </summary>
                private class SportRanking : ResultCoordinator.ResultCoordinatorItemBase
                {
                    ResultHelper<Player, SportsRankingResultsOptions> resultHelper;

                    List<Player> players = new List<Player>();

                    public SportRanking(int sportNumber, BonusPenaltyTimeOrPoints worldNo1Bonus)
                        : base(sportNumber)
                    {
                        // The options carry this sport's World No 1 bonus to each player's
                        // SetPosition.
                        resultHelper = new ResultHelper<Player, SportsRankingResultsOptions>(ComparePlayers, new SportsRankingResultsOptions(worldNo1Bonus));
                    }

                    public void AddPlayer(Player player)
                    {
                        players.Add(player);
                    }

                    /// <summary>
                    /// Sorts a snapshot of all players collected from every team using
                    /// ComparePlayers and sets their positions, which is where the World No 1 line
                    /// is decided.
                    /// </summary>
                    public override void Coordinate()
                    {
                        Player[] playersArray = this.players.ToArray();
                        resultHelper.SortAndSetPositions(playersArray);
                    }

                    private static int ComparePlayers(Player x, Player y, SportsRankingResultsOptions resultsOptions, bool compareForEquals)
                    {
                        // Negated so higher totals rank first. Example: 30 against 20 gives
                        // CompareTo 1, negated to -1, so x comes first. The options and the
                        // compareForEquals flag are ignored.
                        return -x.TotalRanking.CompareTo(y.TotalRanking);
                    }
                }
            }

            private partial class GolfRankingProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Stands in for the time of any round a team did not complete. It is far longer
                /// than a real round, so such teams rank last in that round and lose time
                /// tie-breaks.
                /// </summary>
                private static readonly TimeSpan IncompleteTime = TimeSpan.FromDays(7);

                /// <summary>
                /// Key of the single golf coordinator item that every team shares.
                /// </summary>
                private const int GolfRankingNumber = 0;

                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private TimeLimitBonusOrPenaltyResultComponent timeLimitPenaltyComponent;

                /// <summary>
                /// Keyed by RoundNumber; Dictionary.Add throws if two configured rounds share a
                /// number.
                /// </summary>
                private Dictionary<int, GolfRankingSettingsRound> roundLookup;
                /// <summary>
                /// The round number and start time are set by a start punch and cleared by a valid
                /// finish, so null means no round is open.
                /// </summary>
                private int? roundInProgress;
                private TimeSpan? roundStartTime;
                /// <summary>
                /// Distinct hole controls punched since the last start or finish; their count must
                /// equal the round's Holes at the finish.
                /// </summary>
                private List<CourseControl> roundHolesVisited;
                private TeamResult teamResult;

                /// <summary>
                /// A null Round means the overall leaderboard; a set Round means the speed ranking
                /// for that round only.
                /// </summary>
                private class TeamResultsOptions : IResultsOptions
                {
                    private GolfRankingSettingsRound round;

                    public TeamResultsOptions(GolfRankingSettingsRound round)
                    {
                        this.round = round;
                    }

                    public GolfRankingSettingsRound Round
                    {
                        get { return round; }
                    }
                }

                private partial class TeamResult : IResult<TeamResultsOptions>
                {
                    /// <summary>
                    /// The team's result, where bonus lines are added and points totals are read.
                    /// </summary>
                    private ComplexScoringResult result;

                    /// <summary>
                    /// One entry per round, from a valid finish or from IncompleteTime.
                    /// AddTimeTaken uses Add, so a second entry for the same round would throw; the
                    /// "Round previously finished" check and the missing-rounds-only fill in
                    /// AfterAllPunches keep each round to one entry.
                    /// </summary>
                    private Dictionary<int, TimeSpan> roundTimeTakens = new Dictionary<int, TimeSpan>();

                    private Dictionary<int, ResultDetailTotal> roundBonuses = new Dictionary<int, ResultDetailTotal>();

                    private RankingBonusResultComponent rankingBonusResultComponent = new RankingBonusResultComponent();

                    /// <summary>
                    /// Creating a TeamResult registers the team with the shared golf coordinator
                    /// item, creating that item on the first team with the configured rounds.
                    /// </summary>
                    public TeamResult(ComplexScoringResult result)
                    {
                        this.result = result;

                        var golfRankingCoordinator = result.coordinator.GetItem<GolfRankingCoordinatorItem>(GolfRankingNumber);
                        if (golfRankingCoordinator == null)
                        {
                            golfRankingCoordinator = new GolfRankingCoordinatorItem(result.course.ComplexScoringConfig.GolfRankingSettings.Round);
                            result.coordinator.AddItem(golfRankingCoordinator);
                        }

                        golfRankingCoordinator.AddTeam(this);
                    }

                    /// <summary>
                    /// The team's points total for the configured points set, or 0 if that total is
                    /// null.
                    /// </summary>
                    public decimal FinalScore
                    {
                        get { return result.ResultDetailTotals.GetPointsTotal(this.result.course.ComplexScoringConfig.GolfRankingSettings.PointsSetNumber).GetValueOrDefault(); }
                    }

                    public bool CompletedRound(int roundNumber)
                    {
                        return this.roundTimeTakens.ContainsKey(roundNumber);
                    }

                    public void AddTimeTaken(int roundNumber, TimeSpan timeTaken)
                    {
                        this.roundTimeTakens.Add(roundNumber, timeTaken);
                    }

                    /// <summary>
                    /// The lookups below assume every team has a time for every round, which
                    /// AfterAllPunches guarantees by filling missing rounds with IncompleteTime.
                    /// </summary>
                    public static int CompareTeams(TeamResult x, TeamResult y, TeamResultsOptions resultsOptions, bool compareForEquals)
                    {
                        if (resultsOptions.Round != null)
                            return CommonFunctions.CompareTimes(x.roundTimeTakens[resultsOptions.Round.RoundNumber], y.roundTimeTakens[resultsOptions.Round.RoundNumber], false);

                        int scoreComparison = x.FinalScore.CompareTo(y.FinalScore);
                        // The sign is flipped when the highest points win, so a negative result
                        // always means x ranks ahead.
                        if (!x.result.course.LowestPointsWins(x.result.course.ComplexScoringConfig.GolfRankingSettings.PointsSetNumber))
                            scoreComparison = -scoreComparison;

                        // Example of the tie-break: with equal scores, x with rounds of 30 and 40
                        // minutes and y with 35 and 30 minutes are compared on the sums 70 and 65
                        // minutes.
                        if (scoreComparison == 0)
                        {
                            // if the score is equal then the sum of round times is checked
                            TimeSpan xTimeTaken = TimeSpan.Zero;
                            TimeSpan yTimeTaken = TimeSpan.Zero;
                            foreach (var round in x.result.course.ComplexScoringConfig.GolfRankingSettings.Round)
                            {
                                xTimeTaken += x.roundTimeTakens[round.RoundNumber];
                                yTimeTaken += y.roundTimeTakens[round.RoundNumber];
                            }
                            scoreComparison = CommonFunctions.CompareTimes(xTimeTaken, yTimeTaken, false);
                        }

                        return scoreComparison;
                    }

                    /// <summary>
                    /// Teams without a result get no bonus. For the leaderboard, ranking bonus
                    /// lines are added under "Leaderboard Bonus". For a round, the speed bonus
                    /// detail is stored in roundBonuses by round number for export.
                    /// </summary>
                    public void SetPosition(Position position, TeamResultsOptions resultsOptions)
                    {
                        if (position.GotResult)
                        {
                            var line = new ResultLine(result, null, false);
                            if (resultsOptions.Round == null)
                            {
                                this.rankingBonusResultComponent.AddRankingBonusLines(result, result.course.ComplexScoringConfig.GolfRankingSettings.RankingBonus, "Leaderboard Bonus", position, null, false);
                            }
                            else
                            {
                                // roundBonuses.Add throws if a team is positioned twice for the
                                // same round.
                                this.roundBonuses.Add(resultsOptions.Round.RoundNumber, this.rankingBonusResultComponent.AddRankingBonusLines(result, resultsOptions.Round.RankingBonus, "Round " + resultsOptions.Round.RoundNumber.ToString() + " Speed Bonus", position, null, false));
                            }
                        }
                    }
                }

                public GolfRankingProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return this.Result.course.ComplexScoringConfig.GolfRankingSettings != null; }
                }

                /// <summary>
                /// Builds the round lookup and a fresh TeamResult for this team. Creating the
                /// TeamResult also registers the team with the shared golf coordinator item.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.timeLimitPenaltyComponent = new TimeLimitBonusOrPenaltyResultComponent();
                    this.roundLookup = new Dictionary<int, GolfRankingSettingsRound>();
                    foreach (var round in this.Result.course.ComplexScoringConfig.GolfRankingSettings.Round)
                        this.roundLookup.Add(round.RoundNumber, round);
                    this.roundHolesVisited = new List<CourseControl>();
                    this.teamResult = new TeamResult(Result);
                }

                /// <summary>
                /// Only finish punches can be invalid, and the first failing check sets the note.
                /// Example: a round with 9 holes where 8 were visited gives "Only 8!". Start and
                /// hole punches always pass.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool isInvalid = false;

                    // check round has finished
                    if (punch.Control.ComplexScoringConfig.GolfRoundStartFinishControl != null && punch.Control.ComplexScoringConfig.GolfRoundStartFinishControl.IsFinish)
                    {
                        isInvalid = true;
                        if (this.teamResult.CompletedRound(punch.Control.ComplexScoringConfig.GolfRoundStartFinishControl.RoundNumber))
                        {
                            line.AddNote("Round previously finished");
                        }
                        else if (this.roundStartTime == null)
                            line.AddNote("Not started");
                        else if (MaxPunchTime(punch, false) == null)
                            line.AddNote("No finish time");
                        else if (this.roundInProgress.Value != punch.Control.ComplexScoringConfig.GolfRoundStartFinishControl.RoundNumber)
                        {
                            // A finish for a different round than the one started is rejected, and
                            // the open round stays open.
                            line.AddNote("Wrong round!");
                        }
                        else if (this.roundHolesVisited.Count != this.roundLookup[this.roundInProgress.Value].Holes)
                        {
                            line.AddNote("Only " + this.roundHolesVisited.Count.ToString() + "!");
                        }
                        else
                            isInvalid = false;
                    }

                    return isInvalid;
                }

                /// <summary>
                /// Start punches open a round, valid finish punches close it, and hole punches are
                /// recorded. One control can serve as both a finish and a hole, and the hole step
                /// runs after the round handling.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.GolfRoundStartFinishControl != null)
                        {
                            // A start punch opens a round even while another is open: it replaces
                            // the round number and start time and clears the holes visited.
                            if (!punch.Control.ComplexScoringConfig.GolfRoundStartFinishControl.IsFinish)
                            {
                                this.roundInProgress = punch.Control.ComplexScoringConfig.GolfRoundStartFinishControl.RoundNumber;
                                // The start time comes from MinPunchTime and the finish from
                                // MaxPunchTime, so the round time runs from the start punch to the
                                // finish punch as those helpers measure them.
                                this.roundStartTime = MinPunchTime(punch, false);
                                this.roundHolesVisited.Clear();
                            }
                            else
                            {
                                // The .Value reads rely on IsInvalid having rejected finishes
                                // without a start time or finish time.
                                TimeSpan timeTaken = (MaxPunchTime(punch, false).Value - this.roundStartTime.Value);

                                // A time-limit bonus or penalty is applied only when the round has
                                // both a limit and a rule configured.
                                if (roundLookup[this.roundInProgress.Value].TimeLimit != null && roundLookup[this.roundInProgress.Value].TimeLimitBonusOrPenalty != null)
                                    this.timeLimitPenaltyComponent.ApplyBonusesOrPenalties(this.Result, line, roundLookup[this.roundInProgress.Value].TimeLimitBonusOrPenalty, timeTaken, roundLookup[this.roundInProgress.Value].TimeLimit.Value, null);

                                // The round speed bonus is not known yet; it is added later when
                                // the coordinator ranks all teams for this round.
                                if (roundLookup[this.roundInProgress.Value].RankingBonus != null)
                                    line.AddNote("Ranked later");

                                this.teamResult.AddTimeTaken(this.roundInProgress.Value, timeTaken);

                                // Closing the round means another finish for it is reported as
                                // "Round previously finished", and any other finish is reported as
                                // "Not started".
                                this.roundInProgress = null;
                                this.roundStartTime = null;
                                this.roundHolesVisited.Clear();
                            }
                        }

                        // Each hole counts once per round. Holes punched while no round is open
                        // still collect here, but the next start clears them.
                        if (punch.Control.ComplexScoringConfig.GolfHoleControl != null && !this.roundHolesVisited.Contains(punch.Control))
                        {
                            this.roundHolesVisited.Add(punch.Control);
                        }
                    }
                }

                /// <summary>
                /// Gives every uncompleted round the IncompleteTime so that all rounds have a time
                /// entry for ranking. A penalty line is added only when the round has an Incomplete
                /// setting; otherwise the prepared line is discarded.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();

                    foreach (var round in this.Result.course.ComplexScoringConfig.GolfRankingSettings.Round)
                    {
                        if (!this.teamResult.CompletedRound(round.RoundNumber))
                        {
                            var line = new ResultLine(this.Result, null, false);
                            line.DescriptionForNoPunch = "Not completed round " + round.RoundNumber.ToString();
                            if (round.Incomplete != null)
                            {
                                this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(this.Result, line, null, round.Incomplete.BonusPenaltyTimeOrPoints, null);
                                this.Result.AddLine(line);
                            }
                            this.teamResult.AddTimeTaken(round.RoundNumber, IncompleteTime);
                        }
                    }
                }

                /// <summary>
                /// Appends the team's per-round columns after the base ones, in the configured
                /// round order.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        var retVal = new List<ExportColumn>(base.ExportColumns);

                        foreach (var round in this.Result.course.ComplexScoringConfig.GolfRankingSettings.Round)
                            retVal.AddRange(this.teamResult.ExportColumns(round.RoundNumber));

                        return retVal.ToArray();
                    }
                }
            }
        }
    }
}
