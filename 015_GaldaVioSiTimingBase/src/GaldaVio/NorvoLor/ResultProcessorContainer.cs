/*
 * Implements several scoring pieces used by ComplexScoringResult: a footer and export columns for
 * the RalriTro component, a league ladder that swaps RalriTro settings on promotion, snap-group
 * and ranking-position bonuses, dice-value lookup, a tribe-level ranking shared between entries,
 * start and finish time notes, and timeout setup. Components keep running state (points, snapped
 * groups, bonus details) that later calls read back, so the order of calls matters. The tribe
 * processor records each team's card dips during punch processing and registers the team with a
 * shared TribePointResultSet held by the result coordinator. That set's Coordinate ranks all
 * tribes afterwards and writes position, score and bonus back into every registered processor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.NorvoLor
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class RalriTroResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Returns an empty array when no settings are set; otherwise returns three rows:
                /// the settings summary, an empty row as a spacer, and a fixed note about arbiter
                /// adjustments.
                /// </summary>
                public string[][] PrintFooter(ComplexScoringResult result)
                {
                    List<string[]> lines = new List<string[]>();
                    if (settings != null)
                    {
                        StringBuilder footerLine = new StringBuilder();
                        // The summary reads as the formatted mode name, then Close, then Max and
                        // Cap only when they have values, all inside one pair of brackets.
                        footerLine.Append(CommonFunctions.FormatEnumName(settings.Mode.ToString()));
                        footerLine.Append(" (Close: ");
                        footerLine.Append(result.course.Event.CombinedEvent.FormatTimespanElapsed(settings.Close));
                        if (settings.Max.HasValue == true)
                        {
                            footerLine.Append(" Max: ");
                            footerLine.Append(result.course.Event.CombinedEvent.FormatTimespanElapsed(settings.Max.Value));
                        }
                        if (settings.ResultTimeCap.HasValue == true)
                        {
                            footerLine.Append(" Cap: ");
                            footerLine.Append(result.course.Event.CombinedEvent.FormatTimespanElapsed(settings.ResultTimeCap.Value));
                        }
                        footerLine.Append(")");

                        // Each inner array is one printed row; a single-element array gives one
                        // cell per row.
                        lines.Add(new string[] { footerLine.ToString() });
                        lines.Add(new string[0]);
                        lines.Add(new string[] { "Does NOT include any manual bonuses/penalties applied by the independent arbiter." });
                    }
                    return lines.ToArray();
                }

                /// <summary>
                /// Returns no columns when settings are null; the Finish Penalty column is added
                /// only when the result reached the finish control, and LostAllBonus is always
                /// added once settings exist.
                /// </summary>
                public ExportColumn[] ExportColumns(ComplexScoringResult result)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>();
                    if (settings != null)
                    {
                        if (result.gotFinishControl == true)
                        {
                            // A zero finish penalty is exported as null, so the cell is blank
                            // rather than showing a zero time.
                            exportColumns.Add(new ExportColumnElapsedTime(result.course, result.entryConcrete, finishPenalty == TimeSpan.Zero ? (TimeSpan?)null : finishPenalty, "Finish Penalty"));
                        }
                        exportColumns.Add(new ExportColumnString(result.entryConcrete, lostAllBonus.ToString(), "LostAllBonus"));
                    }
                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            /// Runs a league ladder: points are counted separately for each league level, and the
            /// current level's RalriTroSettings drive the wrapped RalriTro component for invalid
            /// checks, punches, final result and footer.
            /// </summary>
            private class LeagueLevelResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Its settings are swapped whenever the current league changes, so every delegated
                /// call uses the rules of the current league.
                /// </summary>
                private RalriTroResultComponent ralriTroResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Collects the league-level and points-based bonus details built in
                /// AfterAllPunches; ExportColumns sums them into the League Bonus column.
                /// </summary>
                private List<ResultDetailBase> bonuses;

                private ComplexScoringConfig.LeagueLevel[] leagueLevels;
                /// <summary>
                /// Index into leagueLevels and pointsInLeagues; it only moves forward, by one step
                /// on each successful promotion.
                /// </summary>
                private int currentLeaguePointer;
                /// <summary>
                /// One running total per league level, aligned by index with leagueLevels, so
                /// points earned before a promotion stay with the old level.
                /// </summary>
                private int[] pointsInLeagues;

                /// <summary>
                /// Needs at least one league level, since level 0 supplies the starting RalriTro
                /// settings.
                /// </summary>
                public LeagueLevelResultComponent(ComplexScoringConfig.LeagueLevel[] leagueLevels)
                {
                    ralriTroResultComponent = new RalriTroResultComponent();
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    bonuses = new List<ResultDetailBase>();
                    this.leagueLevels = leagueLevels;
                    pointsInLeagues = new int[leagueLevels.Length];
                    for (int pointerLoop = 0; pointerLoop < leagueLevels.Length; pointerLoop++)
                    {
                        pointsInLeagues[pointerLoop] = 0;
                    }
                    ralriTroResultComponent.ChangeSettings(leagueLevels[0].RalriTroSettings);
                }

                public int CurrentLeaguePointer
                {
                    get
                    {
                        return currentLeaguePointer;
                    }
                }

                public string CurrentLeagueName
                {
                    get
                    {
                        return leagueLevels[currentLeaguePointer].Name;
                    }
                }

                public int CurrentLeaguePoints
                {
                    get
                    {
                        return pointsInLeagues[currentLeaguePointer];
                    }
                }

                /// <summary>
                /// Adds to the current league only and notes the new running total; for example,
                /// adding 3 and then 2 notes "3pts" and then "5pts".
                /// </summary>
                public void AddPoints(ResultLine line, int points)
                {
                    pointsInLeagues[currentLeaguePointer] += points;
                    line.AddNote(pointsInLeagues[currentLeaguePointer].ToString() + "pts");
                }

                /* NOTE!
                 * This method need calling after all points have been returned
                 * Note that this method IS THE PROMOTION ITSELF!
                 */
                public void AttemptPromotion(ResultLine line)
                {
                    // A level with no PromotionPoints is treated as the top of the ladder. When
                    // PromotionPoints is set, the pointer advances by one, so the level after it
                    // is expected to exist.
                    if (leagueLevels[currentLeaguePointer].PromotionPoints.HasValue == true)
                    {
                        // The threshold is inclusive: with PromotionPoints 10, exactly 10 points
                        // promotes.
                        if (pointsInLeagues[currentLeaguePointer] >= leagueLevels[currentLeaguePointer].PromotionPoints)
                        {
                            ++currentLeaguePointer;
                            // Switches the RalriTro rules straight away, so later punches and the
                            // final result use the new league's settings.
                            ralriTroResultComponent.ChangeSettings(leagueLevels[currentLeaguePointer].RalriTroSettings);
                            line.AddNote("Promoted to " + leagueLevels[currentLeaguePointer].Name);
                        }
                        else
                        {
                            line.AddNote("Need " + leagueLevels[currentLeaguePointer].PromotionPoints.ToString() + "pts");
                        }
                    }
                    else
                    {
                        line.AddNote("Already in " + leagueLevels[currentLeaguePointer].Name);
                    }
                }


                /// <summary>
                /// Delegates to the RalriTro component, so validity depends on the current league's
                /// settings at the time of the call.
                /// </summary>
                public bool IsInvalid(ComplexScoringResult result, ResultLine line, CourseControl control, TimeSpan? punchTime)
                {
                    return ralriTroResultComponent.IsInvalid(result, line, control, punchTime);
                }

                public void ProcessPunch(ComplexScoringResult result, ResultLine line, TeamPunch punch, bool invalid)
                {
                    ralriTroResultComponent.ProcessPunch(result, line, punch, invalid);
                }

                /// <summary>
                /// Uses the league that is current at this point, which is the league after any
                /// promotion has already taken place.
                /// </summary>
                public void AfterAllPunches(ComplexScoringResult result)
                {
                    ResultLine bonusLine = new ResultLine(result, null);
                    // The line has no punch, so the league name serves as its description.
                    bonusLine.DescriptionForNoPunch = leagueLevels[currentLeaguePointer].Name;
                    if (leagueLevels[currentLeaguePointer].RalriTroSettings != null)
                    {
                        bonusLine.AddNote(CommonFunctions.FormatEnumName(leagueLevels[currentLeaguePointer].RalriTroSettings.Mode.ToString()) + " " + result.course.Event.CombinedEvent.FormatTimespanElapsed(leagueLevels[currentLeaguePointer].RalriTroSettings.Close));
                    }
                    if (leagueLevels[currentLeaguePointer].BonusPenaltyTimeOrPoints != null)
                    {
                        // Passes a null punch and a null multiplier, so the league's bonus or
                        // penalty is applied once, as a flat adjustment.
                        bonuses.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(result, bonusLine, null, leagueLevels[currentLeaguePointer].BonusPenaltyTimeOrPoints, null));
                    }
                    result.AddLine(bonusLine);

                    if (leagueLevels[currentLeaguePointer].BonusPerPoint != null)
                    {
                        ResultLine bonusPointLine = new ResultLine(result, null);
                        bonusPointLine.DescriptionForNoPunch = "Points Bonus";
                        ResultDetail bonusPoints = new ResultDetail(result, bonusPointLine);
                        // The bonus scales with the points in the current league; for example, 30
                        // seconds per point with 4 points gives 120 seconds. After a promotion
                        // with no further points added, the new league's total is 0, so this bonus
                        // is 0.
                        bonusPoints.AddBonusTime(TimeSpan.FromSeconds(leagueLevels[currentLeaguePointer].BonusPerPoint.Value.TotalSeconds * pointsInLeagues[currentLeaguePointer]));
                        bonuses.Add(bonusPoints);
                        result.AddLine(bonusPointLine);
                    }

                    // The league bonus lines are added before the RalriTro component finishes its
                    // own end-of-course work.
                    ralriTroResultComponent.AfterAllPunches(result);
                }

                public void CalcFinalResult(ComplexScoringResult result)
                {
                    ralriTroResultComponent.CalcFinalResult(result);
                }

                public string[][] PrintFooter(ComplexScoringResult result)
                {
                    return ralriTroResultComponent.PrintFooter(result);
                }

                public ExportColumn[] ExportColumns(ComplexScoringResult result)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>();
                    exportColumns.AddRange(ralriTroResultComponent.ExportColumns(result));
                    // One column per league level, named after that level, so the column count
                    // follows the number of configured levels.
                    for (int leagueLoop = 0; leagueLoop < leagueLevels.Length; leagueLoop++)
                    {
                        exportColumns.Add(new ExportColumnInt(result.entryConcrete, pointsInLeagues[leagueLoop], leagueLevels[leagueLoop].Name));
                    }
                    exportColumns.Add(new ExportColumnString(result.entryConcrete, CurrentLeagueName, "Final League"));
                    // Combines all league bonus details collected in AfterAllPunches into a single
                    // total.
                    exportColumns.Add(new ExportColumnResultDetail(result.course, result.entryConcrete, new ResultDetailTotal(result, bonuses.ToArray()), "League Bonus"));

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            /// Tracks which named groups were "snapped", meaning their maximum punch separation
            /// fell inside a configured band, and keeps the bonus or penalty total that each
            /// snapped group earned.
            /// </summary>
            private class SnapResultComponent : ResultComponentBase
            {
                private string snapWord;
                /// <summary>
                /// Keyed by group name; its count is the number of distinct groups snapped.
                /// </summary>
                private Dictionary<string, ResultDetailTotal> groupsSnappedWithBonusPenalties = new Dictionary<string, ResultDetailTotal>();
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyOrTimeComponent = new BonusPenaltyTimeOrPointsResultComponent();

                public SnapResultComponent(string snapWord)
                {
                    this.snapWord = snapWord;
                }

                /// <summary>
                /// Every band is checked, not only the first match, so overlapping bands each add
                /// their own bonus detail and their own note. Bands include both ends: with
                /// SnapFrom 0 and SnapTo 5 seconds, a separation of exactly 5 seconds snaps.
                /// </summary>
                public bool Snap(ComplexScoringResult result, ResultLine line, string groupName, ComplexScoringConfig.SnapGroupBand[] snapGroupBands, TimeSpan maxPunchSeparation, decimal? extraMultiplier = null)
                {
                    bool snapped = false;
                    List<ResultDetailBase> details = new List<ResultDetailBase>();
                    foreach (ComplexScoringConfig.SnapGroupBand snapGroupBand in snapGroupBands)
                    {
                        if ((maxPunchSeparation >= snapGroupBand.SnapFrom) && (maxPunchSeparation <= snapGroupBand.SnapTo))
                        {
                            snapped = true;
                            List<string> noteStrings = new List<string>();
                            // An empty or null snapWord adds no note, but a matching band still
                            // counts as a snap.
                            if (string.IsNullOrEmpty(snapWord) == false)
                            {
                                noteStrings.Add(snapWord);
                            }
                            if (snapGroupBand.BonusPenaltyTimeOrPoints != null)
                            {
                                // Uses a null punch; extraMultiplier is passed through to scale
                                // the band's bonus or penalty.
                                details.Add(bonusPenaltyOrTimeComponent.ProcessPunch(result, line, null, snapGroupBand.BonusPenaltyTimeOrPoints, extraMultiplier));
                            }

                            if (noteStrings.Count > 0)
                            {
                                line.AddNote(string.Join(" ", noteStrings.ToArray()));
                            }
                        }
                    }
                    if (snapped == true)
                    {
                        // Dictionary.Add throws on an existing key, so each group name can be
                        // snapped at most once per component.
                        groupsSnappedWithBonusPenalties.Add(groupName, new ResultDetailTotal(result, details.ToArray()));
                    }
                    return snapped;
                }

                public int NumberSnaps
                {
                    get
                    {
                        return groupsSnappedWithBonusPenalties.Count;
                    }
                }

                public bool GroupSnapped(string groupName)
                {
                    return groupsSnappedWithBonusPenalties.ContainsKey(groupName);
                }

                /// <summary>
                /// Returns null for a group that did not snap, so callers must check for null or
                /// call GroupSnapped first.
                /// </summary>
                public ResultDetailTotal GroupBonus(string groupName)
                {
                    if (groupsSnappedWithBonusPenalties.ContainsKey(groupName) == true)
                    {
                        return groupsSnappedWithBonusPenalties[groupName];
                    }

                    return null;
                }
            }

            /// <summary>
            /// Turns a finishing position into bonus lines using the configured position ranges;
            /// each matching range adds its own line to the result.
            /// </summary>
            private class RankingBonusResultComponent : ResultComponentBase
            {
                private TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();
                private PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();

                /// <summary>
                /// Always returns a total, which is empty when rankingBonuses is null, the position
                /// has no result, or no range matches. extraPointsMultiplier and
                /// applyIfLostAllBonus are passed only to the points part, not to the time part.
                /// </summary>
                public ResultDetailTotal AddRankingBonusLines(ComplexScoringResult result, ComplexScoringConfig.RankingBonus[] rankingBonuses, string description, Position position, decimal? extraPointsMultiplier = null, bool applyIfLostAllBonus = false)
                {
                    List<ResultDetail> bonusDetails = new List<ResultDetail>();
                    if (rankingBonuses != null)
                    {
                        if (position.GotResult == true)
                        {
                            foreach (ComplexScoringConfig.RankingBonus rankingBonus in rankingBonuses)
                            {
                                // Both range ends are inclusive: with PositionFrom 1 and
                                // PositionTo 3, positions 1, 2 and 3 all match.
                                if ((rankingBonus.PositionFrom <= position.PositionOrdinal) && (rankingBonus.PositionTo >= position.PositionOrdinal))
                                {
                                    ResultLine bonusLine = new ResultLine(result, null);
                                    // The description combines the caller's text with the position
                                    // text, because the line has no punch of its own.
                                    bonusLine.DescriptionForNoPunch = description + " - " + position.ToString();
                                    if (rankingBonus.TimeControl != null)
                                    {
                                        // A time bonus and a points bonus can both be set on one
                                        // ranking, and both are then added to the same line.
                                        bonusDetails.Add(timeControlComponent.ProcessPunch(result, bonusLine, null, rankingBonus.TimeControl));
                                    }
                                    if (rankingBonus.PointsControl != null)
                                    {
                                        bonusDetails.Add(pointsControlComponent.ProcessPunch(result, bonusLine, rankingBonus.PointsControl, extraPointsMultiplier, applyIfLostAllBonus));
                                    }
                                    result.AddLine(bonusLine);
                                }
                            }

                        }
                    }
                    return new ResultDetailTotal(result, bonusDetails.ToArray());
                }
            }

            /// <summary>
            /// Picks a dice value from an ordered list of controls, using open bands to decide
            /// which entry applies for a given time window.
            /// </summary>
            private class DicePointResultComponent : ResultComponentBase
            {
                private OpenBandResultComponent openBandResultComponent = new OpenBandResultComponent();

                /// <summary>
                /// The first entry that matches wins, so the order of the array decides the result.
                /// An entry with no OpenBand always matches. An entry with an OpenBand needs both
                /// minTime and maxTime to be present and the band to be open for them.
                /// </summary>
                public int? GetDiceValue(ComplexScoringConfig.DicePointControl[] dicePointControls, TimeSpan? minTime, TimeSpan? maxTime, ResultLine line)
                {
                    foreach (ComplexScoringConfig.DicePointControl dicePointControl in dicePointControls)
                    {
                        if (dicePointControl.OpenBand == null || (minTime.HasValue == true && maxTime.HasValue == true && openBandResultComponent.IsOpen(dicePointControl.OpenBand, minTime.Value, maxTime.Value) == true))
                        {
                            return dicePointControl.Value;
                        }
                    }

                    // Reached when no entry matches, including when the array is empty; the line
                    // is noted and null tells the caller that no value applies.
                    line.AddNote("Not open");
                    return null;
                }
            }

            /// <summary>
            /// Scores teams at tribe level: each team's card dips at tribe point controls are
            /// recorded, teams are grouped by a tribe custom field, and a shared set ranks the
            /// tribes and hands out bonus time.
            /// </summary>
            private class TribePointResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Key used both to look up and to construct the single TribePointResultSet in the
                /// coordinator, so that all registrations land in the same set.
                /// </summary>
                private const int TribePointRankingNumber = 0;

                /// <summary>
                /// First dip time for each card on the team. A card counts once however many times
                /// it dips, and its time may be null.
                /// </summary>
                private Dictionary<CardNumber, TimeSpan?> cardsDipped;
                /// <summary>
                /// The fields tribeScore, tribePosition and bonus stay unset until
                /// TribePointResultSet.Coordinate runs and calls SetBonus.
                /// </summary>
                private double? tribeScore;
                private string tribePosition;
                private TimeSpan? bonus;

                public TribePointResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.TribePointSettings != null;
                    }
                }

                /// <summary>
                /// A fresh dictionary is created here; ProcessPunch and the tribe set both read it.
                /// </summary>
                public override void InitaliseStorage()
                {
                    cardsDipped = new Dictionary<CardNumber, TimeSpan?>();
                }

                /// <summary>
                /// Never marks a punch invalid; this processor only records data.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }

                /// <summary>
                /// Punches already marked invalid are ignored, both for tribe registration and for
                /// dip counting.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (invalid == false)
                    {
                        if (punch.Control.ComplexScoringConfig.StartControl != null)
                        {
                            // The tribe comes from a custom field on the entry that the settings
                            // name; an entry with no value there is noted and never ranked.
                            string tribeName = Result.entryConcrete.Entry.GetManualValueAsString(ManualValueHelper.CustomFieldName(Result.course.ComplexScoringConfig.TribePointSettings.TribeCustomFieldName));
                            if (string.IsNullOrEmpty(tribeName) == true)
                            {
                                line.AddNote("Tribe not set");
                            }
                            else
                            {
                                // Created on first use and then reused, so every entry that
                                // registers through this coordinator joins the same ranking.
                                TribePointResultSet tribeResultSet = Result.coordinator.GetItem<TribePointResultSet>(TribePointRankingNumber);
                                if (tribeResultSet == null)
                                {
                                    tribeResultSet = new TribePointResultSet(Result.course.ComplexScoringConfig.TribePointSettings);
                                    Result.coordinator.AddItem(tribeResultSet);
                                }
                                tribeResultSet.AddResult(tribeName, this);
                            }
                        }
                        // Each card punched at a tribe point control is recorded once, with the
                        // time of its first dip; later dips by the same card leave the stored time
                        // as it is.
                        if (punch.Control.ComplexScoringConfig.TribePointControl != null)
                        {
                            foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                if (cardsDipped.ContainsKey(cardNumber) == false)
                                {
                                    cardsDipped.Add(cardNumber, DefaultPunchTime(punch, false));
                                }
                            }
                        }
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        // Extends the base columns with the tribe position, the team's dip count
                        // and the bonus.
                        List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns);
                        columns.Add(new ExportColumnString(Result.entryConcrete, tribePosition, "Tribe Point Position"));
                        columns.Add(new ExportColumnInt(Result.entryConcrete, cardsDipped.Count, "Tribe Point Visits Team"));
                        // The score is shown as an elapsed time only in average-times mode, where
                        // it is a number of seconds; in dip-count mode it is an average count, so
                        // it is not exported.
                        if (Result.course.ComplexScoringConfig.TribePointSettings.Item is ComplexScoringConfig.TribePointSettingsAverageTimes)
                        {
                            columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, tribeScore.HasValue == false ? (TimeSpan?)null : TimeSpan.FromSeconds(tribeScore.Value), "Tribe Point Average Time"));
                        }
                        columns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, bonus, "Tribe Point Bonus"));

                        return columns.ToArray();
                    }
                }

                /// <summary>
                /// Holds every tribe for this ranking. Coordinate must run after all punches have
                /// been processed so that the dip data is complete.
                /// </summary>
                private class TribePointResultSet : ResultCoordinator.ResultCoordinatorItemBase
                {
                    private ComplexScoringConfig.TribePointSettings settings;
                    private List<TribeResultsStore> results = new List<TribeResultsStore>();

                    public TribePointResultSet(ComplexScoringConfig.TribePointSettings settings) : base(TribePointRankingNumber)
                    {
                        this.settings = settings;
                    }

                    /// <summary>
                    /// Linear search by exact name; the first team of a tribe creates its store,
                    /// and later teams are appended to it.
                    /// </summary>
                    public void AddResult(string tribeName, TribePointResultProcessor result)
                    {
                        TribeResultsStore tribeResultsStore = results.Find(delegate(TribeResultsStore findTribe)
                        {
                            return findTribe.TribeName == tribeName;
                        });
                        if (tribeResultsStore == null)
                        {
                            tribeResultsStore = new TribeResultsStore(this, tribeName);
                            results.Add(tribeResultsStore);
                        }
                        tribeResultsStore.AddResult(result);
                    }

                    /// <summary>
                    /// Tribes are sorted, walked in groups of equal score, and each group shares
                    /// the ranking bonuses for the places it takes up.
                    /// </summary>
                    public override void Coordinate()
                    {
                        TribeResultsStore[] sortedResults = results.ToArray();
                        Array.Sort(sortedResults, CompareTribes);
                        Queue<TribeResultsStore> resultsQueue = new Queue<TribeResultsStore>(sortedResults);
                        int position = 0;
                        while (resultsQueue.Count > 0)
                        {
                            List<TribeResultsStore> equalTribes = new List<TribeResultsStore>();
                            equalTribes.Add(resultsQueue.Dequeue());
                            // Ties use exact double equality on TribeScore, so only identical
                            // scores share a position.
                            while ((resultsQueue.Count > 0) && (resultsQueue.Peek().TribeScore == equalTribes[0].TribeScore))
                            {
                                equalTribes.Add(resultsQueue.Dequeue());
                            }
                            double sumSeconds = 0;
                            // Adds up the bonuses for every ranking place the tied group covers.
                            // For example, two tribes tied from position 0 cover places 1 and 2;
                            // with bonuses of 60 and 30 seconds the sum is 90.
                            foreach (ComplexScoringConfig.TribePointSettingsRanking ranking in settings.Ranking)
                            {
                                if ((ranking.Position > position) && (ranking.Position <= (position + equalTribes.Count)))
                                {
                                    sumSeconds += ranking.Bonus.TotalSeconds;
                                }
                            }
                            // The bonus is split evenly: 90 seconds shared by 2 tribes gives 45
                            // seconds each.
                            sumSeconds /= equalTribes.Count;

                            // Tied tribes get the position text for the first place they share,
                            // followed by "=".
                            string tribePosition = CommonFunctions.SmartPosition(position + 1);
                            if (equalTribes.Count > 1)
                            {
                                tribePosition += "=";
                            }
                            foreach (TribeResultsStore tribeStore in equalTribes)
                            {
                                tribeStore.SetBonus(tribePosition, sumSeconds, settings.BonusPerDip);
                            }
                            // Skips past the tied places, so the next tribe after a two-way tie
                            // for 1st is placed 3rd.
                            position += equalTribes.Count;
                        }
                    }

                    /// <summary>
                    /// Sorts ascending by score, so a lower average time ranks first; in dip-count
                    /// mode the order is reversed, so more dips per team ranks first.
                    /// </summary>
                    private int CompareTribes(TribeResultsStore x, TribeResultsStore y)
                    {
                        int compareTribes = x.TribeScore.CompareTo(y.TribeScore);
                        if (settings.Item is ComplexScoringConfig.TribePointSettingsAverageDipCountPerTeam)
                        {
                            compareTribes = -compareTribes;
                        }
                        return compareTribes;
                    }

                    private class TribeResultsStore
                    {
                        private TribePointResultSet resultsSet;
                        private string tribeName;
                        private List<TribePointResultProcessor> results = new List<TribePointResultProcessor>();

                        public TribeResultsStore(TribePointResultSet resultsSet, string tribeName)
                        {
                            this.resultsSet = resultsSet;
                            this.tribeName = tribeName;
                        }

                        public string TribeName
                        {
                            get
                            {
                                return tribeName;
                            }
                        }

                        public void AddResult(TribePointResultProcessor result)
                        {
                            results.Add(result);
                        }

                        /// <summary>
                        /// Calculated each time it is read, from the current dip data of every team
                        /// in the tribe; returns 0 for any other kind of settings item.
                        /// </summary>
                        public double TribeScore
                        {
                            get
                            {
                                if (resultsSet.settings.Item is ComplexScoringConfig.TribePointSettingsAverageTimes)
                                {
                                    ComplexScoringConfig.TribePointSettingsAverageTimes averageTimesSettings = resultsSet.settings.Item as ComplexScoringConfig.TribePointSettingsAverageTimes;
                                    // Gathers all non-null dip times from every team in the tribe;
                                    // cards with no time are left out.
                                    List<TimeSpan> dipTimes = new List<TimeSpan>();
                                    foreach (TribePointResultProcessor result in results)
                                    {
                                        foreach (TimeSpan? dipTime in result.cardsDipped.Values)
                                        {
                                            if (dipTime != null)
                                            {
                                                dipTimes.Add(dipTime.Value);
                                            }
                                        }
                                    }
                                    TimeSpan[] sortedDipTimes = dipTimes.ToArray();
                                    Array.Sort(sortedDipTimes);
                                    double sumSeconds = 0;
                                    // Takes the FirstN fastest times and fills any missing places
                                    // with TimeForNotEnough. For example, with FirstN 3, times of
                                    // 100 and 120 seconds, and 600 seconds for a missing time:
                                    // (100 + 120 + 600) / 3 ≈ 273.3 seconds.
                                    for (int topTimeLoop = 0; topTimeLoop < averageTimesSettings.FirstN; ++topTimeLoop)
                                    {
                                        if (topTimeLoop < sortedDipTimes.Length)
                                        {
                                            sumSeconds += sortedDipTimes[topTimeLoop].TotalSeconds;
                                        }
                                        else
                                        {
                                            sumSeconds += averageTimesSettings.TimeForNotEnough.TotalSeconds;
                                        }
                                    }
                                    return sumSeconds / averageTimesSettings.FirstN;
                                }
                                else if (resultsSet.settings.Item is ComplexScoringConfig.TribePointSettingsAverageDipCountPerTeam)
                                {
                                    int sumDips = 0;
                                    foreach (TribePointResultProcessor result in results)
                                    {
                                        // Counts distinct cards per team; for example, teams with
                                        // 3 and 5 dips average 4.0.
                                        sumDips += result.cardsDipped.Count;
                                    }
                                    return (double)sumDips / results.Count;
                                }
                                return 0;
                            }
                        }

                        /// <summary>
                        /// Writes the shared score and position to every team in the tribe, but
                        /// gives a bonus only to teams that dipped at least one card and have not
                        /// lost all bonus.
                        /// </summary>
                        public void SetBonus(string tribePosition, double bonusSeconds, bool bonusPerDip)
                        {
                            foreach (TribePointResultProcessor result in results)
                            {
                                result.tribeScore = TribeScore;
                                result.tribePosition = tribePosition;
                                if ((bonusSeconds != 0) && (result.cardsDipped.Count > 0) && (result.Result.ResultDetailTotals.LostAllBonus == false))
                                {
                                    double totalBonusSeconds;
                                    // In per-dip mode the tribe's share is multiplied by the
                                    // team's own dip count; for example, 45 seconds times 3 dips
                                    // gives 135 seconds.
                                    if (bonusPerDip == true)
                                    {
                                        totalBonusSeconds = bonusSeconds * result.cardsDipped.Count;
                                    }
                                    else
                                    {
                                        totalBonusSeconds = bonusSeconds;
                                    }
                                    // Rounds to whole seconds with midpoint values going away from
                                    // zero; for example, 22.5 seconds becomes 23.
                                    int totalBonusSecondsRounded = (int)Math.Round(totalBonusSeconds, MidpointRounding.AwayFromZero);
                                    result.bonus = TimeSpan.FromSeconds(totalBonusSecondsRounded);
                                    // The bonus goes on its own line without a punch, which is
                                    // added to the team's result.
                                    ResultLine bonusLine = new ResultLine(result.Result, null);
                                    bonusLine.DescriptionForNoPunch = "Tribe Point Bonus";
                                    ResultDetail bonus = new ResultDetail(result.Result, bonusLine);
                                    bonus.AddBonusTime(result.bonus.Value);
                                    result.Result.AddLine(bonusLine);
                                }
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Adds the start punch time, and the finish punch time when a start was punched, as notes
        /// on the punch lines; it never changes the score.
        /// </summary>
        private class StartResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Set by a start punch and read when the finish punch arrives, so it relies on
                /// punches being processed in order.
                /// </summary>
                private bool didPunchingStart = false;

                public StartResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                /// <summary>
                /// Applies when any control on the course's only variant is set up as a start
                /// control.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.StartControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (alreadyInvalid == false)
                    {
                        if (punch.Control.ComplexScoringConfig.StartControl != null)
                        {
                            // At a start control the earliest punch time is noted.
                            line.AddNote(TimeFunctions.TimeSpanToTimeHHMMSS(MinPunchTime(punch, true)));
                            didPunchingStart = true;
                        }

                        if (punch.Control.ComplexScoringConfig.FinishControl != null)
                        {
                            // A finish punch without an earlier start punch is not noted.
                            if (didPunchingStart == true)
                            {
                                // At a finish control the latest punch time is noted.
                                line.AddNote(TimeFunctions.TimeSpanToTimeHHMMSS(MaxPunchTime(punch, true)));
                            }
                        }
                    }

                    // Returns false in every case.
                    return false;
                }
            }

            private partial class TimeoutResultProcessor : ResultProcessorBaseNew
            {
                private TimeoutComponent timeoutComponent;
                private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;

                /// <summary>
                /// Keyed by timeout number, with one entry per distinct number across all timeout
                /// end controls; every value starts as null.
                /// </summary>
                private Dictionary<int, TimeSpan?> timeoutTimes;

                public TimeoutResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                /// <summary>
                /// Applies when any control is excluded from time, or has at least one timeout
                /// start or end entry.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ExcludeFromTime != CourseControl.ExcludeFromTimeEnum.DoNotExclude)
                            {
                                return true;
                            }
                            if ((control.ComplexScoringConfig.TimeoutStartControl != null) && (control.ComplexScoringConfig.TimeoutStartControl.Length > 0))
                            {
                                return true;
                            }
                            if ((control.ComplexScoringConfig.TimeoutEndControl != null) && (control.ComplexScoringConfig.TimeoutEndControl.Length > 0))
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// The components and the dictionary are created here rather than in the
                /// constructor.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.timeoutComponent = new TimeoutComponent();
                    this.timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();

                    timeoutTimes = new Dictionary<int, TimeSpan?>();
                    foreach (CourseControl control in this.Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.TimeoutEndControl != null)
                        {
                            foreach (ComplexScoringConfig.TimeoutEndControl endTimeoutControl in control.ComplexScoringConfig.TimeoutEndControl)
                            {
                                // The same timeout number on several end controls gives one entry
                                // only, since Dictionary.Add would throw on a repeated key.
                                if (timeoutTimes.ContainsKey(endTimeoutControl.TimeoutNumber) == false)
                                {
                                    timeoutTimes.Add(endTimeoutControl.TimeoutNumber, null);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Never marks a punch invalid.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }
            }
        }
    }
}
