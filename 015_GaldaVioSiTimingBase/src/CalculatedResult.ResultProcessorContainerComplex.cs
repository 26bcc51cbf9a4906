/*
 * Private components and processors nested in CalculatedResult implement the rules of complex
 * scoring: close, max and cap times, league levels, snapping of groups, ranking bonuses, dice
 * values, spelling words, role allocation and start/finish punches. Most components keep
 * per-result state in fields, such as points per league, the current word, roles held and groups
 * snapped. That state builds up as splits are passed in through ProcessPunch or similar calls, and
 * is read later by AfterAllPunches, CalculateTotal, PrintFooter and ExportColumns. Adjustments
 * made after all punches go through the createSplitForAdjustment delegate, whose callback records
 * ResultDetail bonuses against a new labelled split, while getSplitTotal exposes the finish time
 * and bonus totals. LeagueLevelResultComponent wraps a RalriTroResultComponent and swaps its
 * settings on promotion, so close, max and cap behaviour follows the current league.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.ManualValue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GaldaVio.SiTimingBase
{

    public static partial class CalculatedResult
    {

        /// <summary>
        /// Used by complex scoring methods only
        /// </summary>
        private static partial class ResultProcessorContainerComplex
        {
            /// <summary>
            /// Handles close, max and result time cap
            /// </summary>
            private partial class RalriTroResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Applies two post-punch adjustments in turn: cancelling bonuses when the finish
                /// is past the max time, then limiting the time bonus to the cap. getSplitTotal is
                /// invoked again for every read rather than cached in a local.
                /// </summary>
                public void AfterAllPunches(
                    CalculatedResult.SplitWorking.ResultWorking result,
                    GetSplitTotalDelegate getSplitTotal,
                    CreateSplitForAdjustmentDelegate createSplitForAdjustment
                    )
                {
                    // Both the component settings and the course's TimeSettings must be present;
                    // if either is null, no adjustment split is created.
                    if (this.settings == null || result.CourseVariant.Course.ComplexScoringConfig.TimeSettings == null)
                    {
                        // No settings -> nothing to do
                        return;
                    }

                    // All four conditions are needed: a finish time, a Max setting, a finish time
                    // later than the MaxTime worked out for this result, and a Max item of the
                    // lose-all-bonus type. Any other kind of Max item leads to no action here.
                    if (getSplitTotal.Invoke().FinishTime != null && this.settings.Max != null && getSplitTotal.Invoke().FinishTime.Value > MaxTime(result, this.settings.Max) && this.settings.Max.Item is RalriTroSettingsMaxLoseAllBonus)
                    {
                        RalriTroSettingsMaxLoseAllBonus loseAllBonus = this.settings.Max.Item as RalriTroSettingsMaxLoseAllBonus;
                        // The callback adds the negative of each bonus it cancels, so the net
                        // bonus becomes zero. For example, a 5:00 time bonus gets a -5:00 entry on
                        // the "Over Max" split.
                        createSplitForAdjustment.Invoke(result, "Over Max", false, (split) =>
                        {
                            split.AddNote("All bonuses lost");
                            ResultDetail loseBonus = new ResultDetail(split, null);
                            // Time bonuses are cancelled only when the settings' Time flag is set
                            // and a time bonus total exists; a null total is left alone.
                            if (loseAllBonus.Time)
                            {
                                if (getSplitTotal.Invoke().ResultDetailTotals.TimeBonus != null)
                                {
                                    loseBonus.AddBonusTime(-getSplitTotal.Invoke().ResultDetailTotals.TimeBonus.Value);
                                }
                            }
                            if (loseAllBonus.Points != null)
                            {
                                // Only the points sets listed in the settings are cancelled, each
                                // by adding the negative of that set's current points bonus;
                                // points sets not listed keep their bonus.
                                foreach (RalriTroSettingsMaxLoseAllBonusPoints pointsSet in loseAllBonus.Points)
                                {
                                    if (getSplitTotal.Invoke().ResultDetailTotals.GetPointsBonus(pointsSet.PointsSetNumber) != null)
                                    {
                                        loseBonus.AddBonusPoints(pointsSet.PointsSetNumber,
                                            -getSplitTotal.Invoke().ResultDetailTotals.GetPointsBonus(pointsSet.PointsSetNumber).Value);
                                    }
                                }
                            }
                            // The detail is flagged through LoseAllBonus, and the component flag
                            // is set so that ExportColumns reports True in the LostAllBonus
                            // column.
                            loseBonus.LoseAllBonus();
                            this.lostAllBonus = true;
                        });
                    }

                    // The finish-early bonus sits inside the over-cap branch, so it is given only
                    // when the time bonus exceeds the cap. Example: bonus 12:00 with cap 10:00
                    // adds -2:00. Close 60:00 and finish 50:00 give 600 s; with a multiplier of
                    // 0.5 that adds a further 300 s bonus.
                    if (this.settings.BonusTimeCap != null)
                    {
                        // Limit the bonus to the cap, then add bonus for finishing early
                        if (getSplitTotal.Invoke().ResultDetailTotals.TimeBonus != null)
                        {
                            if (getSplitTotal.Invoke().ResultDetailTotals.TimeBonus.Value > this.settings.BonusTimeCap.Cap)
                            {
                                createSplitForAdjustment.Invoke(result, "Bonus Cap", false, (split) =>
                                {
                                    // Cap minus the current total is negative here, because this
                                    // branch runs only when the total is above the cap.
                                    new ResultDetail(split, null).AddBonusTime(this.settings.BonusTimeCap.Cap - getSplitTotal.Invoke().ResultDetailTotals.TimeBonus.Value);

                                    if (getSplitTotal.Invoke().FinishTime.HasValue)
                                    {
                                        double timeFinishedBeforeClose = (CloseTime(result, this.settings.Close) - getSplitTotal.Invoke().FinishTime.Value).TotalSeconds;
                                        // A finish at or after the close time gives no
                                        // early-finish bonus; only a positive gap counts.
                                        if (timeFinishedBeforeClose > 0)
                                        {
                                            TimeSpan bonusFinishEarly = TimeSpan.FromSeconds(timeFinishedBeforeClose * this.settings.BonusTimeCap.FinishEarlyTimeBonusMultiplier);
                                            new ResultDetail(split, null).AddBonusTime(bonusFinishEarly);
                                        }
                                    }

                                });
                            }
                        }
                    }
                }

                /// <summary>
                /// Returns a ModifyTime that replaces the total, or null to keep the basic total.
                /// Null is returned when there are no settings or no finish time, and also when
                /// padding and capping leave the time unchanged.
                /// </summary>
                public ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    if (this.settings == null || splitFinal.FinishTime == null)
                    {
                        return null;
                    }

                    // The basic total calculated from the finish time is the starting point; both
                    // padding and the cap adjust a copy of it, so the two can be compared at the
                    // end.
                    TimeSpan total = splitFinal.CalculateTotalBasic(splitFinal.FinishTime).Value;
                    TimeSpan calculatedTime = total;

                    // Padding applies only to results that have not failed, have a SetTime and
                    // belong to a course with TimeSettings. While padding applies, the manual
                    // value cancels out: calculatedTime ends at total + SetTime - finish. Example:
                    // SetTime 90:00, finish 75:00 and manual 5:00 give +5:00 then +10:00, so
                    // +15:00 in all, the same as with no manual value. Once timeRun reaches
                    // SetTime, the manual value simply adds to the time, e.g. finish 88:00 plus
                    // manual 5:00 gives +5:00.
                    if (this.settings.SetTime != null && !splitFinal.ResultDetailTotals.Failed && splitFinal.Result.CourseVariant.Course.ComplexScoringConfig.TimeSettings != null)
                    {
                        // Pad out finish time with fros time if they ran quickly
                        TimeSpan timeRun = splitFinal.FinishTime.Value;
                        if (!string.IsNullOrEmpty(settings.ManualValueFinishTimeAdjustForSetTime))
                        {
                            // The manual value is looked up by the name held in the settings; a
                            // value of any other type than ManualValueSeconds comes back null from
                            // the cast and is ignored.
                            ManualValueSeconds usedInsteadOfFinishTime = splitFinal.Result.Entry.GetManualValue(settings.ManualValueFinishTimeAdjustForSetTime) as ManualValueSeconds;
                            if (usedInsteadOfFinishTime != null)
                            {
                                timeRun += usedInsteadOfFinishTime.ValueAsTimeSpan;
                                calculatedTime += usedInsteadOfFinishTime.ValueAsTimeSpan;
                            }
                        }
                        if (timeRun < this.settings.SetTime.Value)
                        {
                            calculatedTime += this.settings.SetTime.Value - timeRun;
                        }
                    }

                    // The cap is applied after padding, so it can remove padding too. Example: a
                    // padded 130:00 with a cap of 120:00 becomes 120:00.
                    if (this.settings.ResultTimeCap != null)
                    {
                        // Limit the calculated time to the cap
                        if (calculatedTime > this.settings.ResultTimeCap.Value)
                        {
                            calculatedTime = this.settings.ResultTimeCap.Value;
                        }
                    }

                    // If neither padding nor the cap changed the time, null is returned rather
                    // than a ModifyTime holding the same value.
                    if (calculatedTime != total)
                    {
                        return new ModifyTime(calculatedTime);
                    }

                    return null;
                }

                /// <summary>
                /// Without settings the result is an empty array. Otherwise it returns three lines:
                /// the "Close/Max/Cap" line, a blank line and the arbiter note. Max and Cap appear
                /// only when configured, and the times are formatted with the combined event's
                /// display elapsed format.
                /// </summary>
                public FooterLine[] PrintFooter(
                    CalculatedResult.SplitWorking.ResultWorking result,
                    CalculatedResult.SplitTotal splitTotal
                    )
                {
                    List<FooterLine> footerLines = new List<FooterLine>();
                    if (this.settings != null)
                    {
                        StringBuilder line1 = new StringBuilder();
                        line1.Append("Close: ");
                        line1.Append(result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, CloseTime(result, this.settings.Close)));
                        if (this.settings.Max != null)
                        {
                            line1.Append(" Max: ");
                            line1.Append(result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, MaxTime(result, this.settings.Max)));
                        }
                        if (this.settings.ResultTimeCap != null)
                        {
                            line1.Append(" Cap: ");
                            line1.Append(result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, this.settings.ResultTimeCap.Value));
                        }
                        footerLines.Add(FooterLine.Single(line1.ToString(), false));
                        footerLines.Add(FooterLine.Blank);
                        footerLines.Add(FooterLine.Single("Does NOT include any manual bonuses/penalties applied by the independent arbiter.", false));
                    }
                    return footerLines.ToArray();
                }

                /// <summary>
                /// Adds no columns without settings. Otherwise it adds an optional "Finish Penalty"
                /// column and always a "LostAllBonus" column holding bool.ToString(), so "True" or
                /// "False".
                /// </summary>
                public ExportColumn[] ExportColumns(
                    CalculatedResult.SplitWorking.ResultWorking result,
                    EntryEvent entry,
                    CalculatedResult.SplitTotal splitTotal
                    )
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>();

                    if (this.settings != null)
                    {
                        // The finish penalty column appears only when a finish control was punched
                        // and the close penalty factor is non-zero. A zero penalty is passed as
                        // null rather than as TimeSpan.Zero.
                        if (this.gotFinishControl && this.settings.Close.PenaltyFactor != 0)
                        {
                            // Add finish penalty
                            exportColumns.Add(
                                new ExportColumnElapsedTime(
                                    result.CourseVariant.Course,
                                    entry,
                                    this.finishPenalty == TimeSpan.Zero ? null : (TimeSpan?)this.finishPenalty,
                                    "Finish Penalty",
                                    null
                                    )
                                );
                        }
                        exportColumns.Add(new ExportColumnString(entry, this.lostAllBonus.ToString(), "LostAllBonus"));
                    }

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            /// Handles league levels
            /// </summary>
            private class LeagueLevelResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Inner component whose close, max and cap settings are replaced with the current
                /// league's settings on each promotion.
                /// </summary>
                private RalriTroResultComponent ralriTroResultComponent;

                /// <summary>
                /// Applies each league's own BonusPenaltyTimeOrPoints in AfterAllPunches.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                /// <summary>
                /// Collects the details created by league and points bonuses so that ExportColumns
                /// can total them under "League Bonus".
                /// </summary>
                private List<ResultDetailBase> bonuses;

                /// <summary>
                /// Leagues in promotion order: index 0 is where every result starts, and each
                /// promotion moves to the next index.
                /// </summary>
                private LeagueLevel[] leagueLevels;

                /// <summary>
                /// Index into both leagueLevels and pointsInLeagues; it starts at the default 0 and
                /// only ever increases.
                /// </summary>
                private int currentLeaguePointer;

                /// <summary>
                /// Points earned in each league, kept parallel to leagueLevels. Points stay with
                /// the league where they were earned, so after a promotion the new league counts
                /// from 0.
                /// </summary>
                private int[] pointsInLeagues;

                /// <summary>
                /// leagueLevels must hold at least one level, since the first level's settings are
                /// read straight away; an empty array makes leagueLevels[0] throw.
                /// </summary>
                public LeagueLevelResultComponent(
                        CourseVariant courseVariant,
                        LeagueLevel[] leagueLevels
                    )
                {
                    this.ralriTroResultComponent = new RalriTroResultComponent(courseVariant);
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    this.bonuses = new List<ResultDetailBase>();

                    this.leagueLevels = leagueLevels;
                    this.pointsInLeagues = new int[leagueLevels.Length];
                    for (int index = 0; index < leagueLevels.Length; index++)
                    {
                        this.pointsInLeagues[index] = 0;
                    }
                    this.ralriTroResultComponent.ChangeSettings(leagueLevels[0].RalriTroSettings);
                }

                public int CurrentLeaguePointer
                {
                    get { return this.currentLeaguePointer; }
                }

                public string CurrentLeagueName
                {
                    get { return this.leagueLevels[this.currentLeaguePointer].Name; }
                }

                public int CurrentLeaguePoints
                {
                    get { return this.pointsInLeagues[this.currentLeaguePointer]; }
                }

                /// <summary>
                /// Points go only to the current league. The note shows the league's new running
                /// total, e.g. 10 pts plus 5 gives "15pts".
                /// </summary>
                public void AddPoints(
                    SplitWorking split,
                    int points
                    )
                {
                    this.pointsInLeagues[this.currentLeaguePointer] += points;
                    split.AddNote(this.pointsInLeagues[this.currentLeaguePointer].ToString() + "pts");
                }

                /// <summary>
                /// A null PromotionPoints marks a league with no further promotion. A level that
                /// has PromotionPoints must therefore have a next level, because promotion moves
                /// the pointer up one. Example: needing 20 with 25 points promotes; needing 20 with
                /// 15 points adds the note "Need 20pts" and stays.
                /// </summary>
                public void AttemptPromotion(
                        SplitWorking split
                    )
                {
                    if (this.leagueLevels[this.currentLeaguePointer].PromotionPoints == null)
                    {
                        split.AddNote("Already in " + this.leagueLevels[this.currentLeaguePointer].Name);
                        return;
                    }
                    if (this.pointsInLeagues[this.currentLeaguePointer] < this.leagueLevels[this.currentLeaguePointer].PromotionPoints.Value)
                    {
                        split.AddNote("Need " + this.leagueLevels[this.currentLeaguePointer].PromotionPoints.Value.ToString() + "pts");
                        return;
                    }
                    // The pointer moves before settings and the note are updated, so both of them
                    // use the new league.
                    this.currentLeaguePointer++;
                    this.ralriTroResultComponent.ChangeSettings(this.leagueLevels[this.currentLeaguePointer].RalriTroSettings);
                    split.AddNote("Promoted to " + this.leagueLevels[this.currentLeaguePointer].Name);
                }

                /// <summary>
                /// Validity is judged entirely by the wrapped component, using the current league's
                /// settings.
                /// </summary>
                public bool IsInvalid(
                        SplitWorking split
                    )
                {
                    return this.ralriTroResultComponent.IsInvalid(split);
                }

                public void ProcessPunch(
                        SplitWorking split
                    )
                {
                    this.ralriTroResultComponent.ProcessPunch(split);
                }

                /// <summary>
                /// An adjustment split named after the current league is requested even when that
                /// league has no bonus or penalty. The points bonus uses only the current league's
                /// points, e.g. 30 s per point times 12 points gives a 360 s bonus. The wrapped
                /// component's max and cap handling is requested last.
                /// </summary>
                public void AfterAllPunches(
                    CalculatedResult.SplitWorking.ResultWorking result,
                    GetSplitTotalDelegate getSplitTotal,
                    CreateSplitForAdjustmentDelegate createSplitForAdjustment
                    )
                {
                    createSplitForAdjustment.Invoke(result, this.leagueLevels[this.currentLeaguePointer].Name, false, (split) =>
                    {
                        // League level bonus/penalty
                        if (this.leagueLevels[this.currentLeaguePointer].BonusPenaltyTimeOrPoints != null)
                        {
                            this.bonuses.Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                 split, null, this.leagueLevels[this.currentLeaguePointer].BonusPenaltyTimeOrPoints, null));
                        }
                    });

                    if (this.leagueLevels[this.currentLeaguePointer].BonusPerPoint != null)
                    {
                        // Add points bonus
                        createSplitForAdjustment.Invoke(result, "Points Bonus", false, (split) =>
                        {
                            ResultDetail bonusForPoints = new ResultDetail(split, null);
                            bonusForPoints.AddBonusTime(
                                TimeSpan.FromSeconds(
                                this.leagueLevels[this.currentLeaguePointer].BonusPerPoint.Value.TotalSeconds
                                * this.pointsInLeagues[this.currentLeaguePointer]
                                )
                            );
                            this.bonuses.Add(bonusForPoints);
                        });
                    }

                    this.ralriTroResultComponent.AfterAllPunches(result, getSplitTotal, createSplitForAdjustment);
                }

                /// <summary>
                /// The total is worked out entirely by the wrapped component with the settings of
                /// the final league reached.
                /// </summary>
                public ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    return this.ralriTroResultComponent.CalculateTotal(splitFinal);
                }

                public FooterLine[] PrintFooter(
                        SplitWorking.ResultWorking result,
                        SplitTotal splitTotal
                    )
                {
                    return this.ralriTroResultComponent.PrintFooter(result, splitTotal);
                }

                /// <summary>
                /// Columns come in this order: the wrapped component's columns, one integer column
                /// per league named after that league, "Final League", then the "League Bonus"
                /// detail columns built from the collected bonuses.
                /// </summary>
                public ExportColumn[] ExportColumns(
                    SplitWorking.ResultWorking result,
                    EntryEvent entry,
                    SplitTotal splitTotal
                    )
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>();

                    exportColumns.AddRange(
                            this.ralriTroResultComponent.ExportColumns(result, entry, splitTotal)
                        );

                    for (int index = 0; index < this.leagueLevels.Length; index++)
                    {
                        exportColumns.Add(
                            new ExportColumnInt(entry, this.pointsInLeagues[index], this.leagueLevels[index].Name)
                        );
                    }

                    exportColumns.Add(
                        new ExportColumnString(entry, this.CurrentLeagueName, "Final League")
                    );

                    exportColumns.AddRange(
                        ExportColumnResultDetail.CreateExportColumns(result.CourseVariant.Course, entry, new ResultDetailTotal(result, this.bonuses.ToArray()), "League Bonus", true)
                        );

                    return exportColumns.ToArray();
                }
            }

            /// <summary>
            /// Handles snapping of groups
            /// </summary>
            private class SnapResultComponent : ResultComponentBase
            {
                /// <summary>
                /// Note added once for every matching band when the word is non-empty; it can
                /// repeat if several bands match.
                /// </summary>
                private string snapWord;

                /// <summary>
                /// Maps each snapped group name to the total of its snap bonuses. Having the key at
                /// all means the group snapped. Dictionary.Add throws on a duplicate key, so a
                /// group can snap only once per result.
                /// </summary>
                private Dictionary<string, ResultDetailTotal> groupsSnappedWithBonusPenalties = new Dictionary<string, ResultDetailTotal>();

                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyOrTimeComponent = new BonusPenaltyTimeOrPointsResultComponent();

                public SnapResultComponent(
                    string snapWord
                    )
                {
                    this.snapWord = snapWord;
                }

                /// <summary>
                /// Both band limits are inclusive, and bands may overlap. Example: a separation of
                /// 4 s matches both a 0–5 s band and a 3–10 s band.
                /// </summary>
                private SnapGroupBand[] GetApplicableSnapBands(
                        ComplexScoringConfig.SnapGroupBand[] snapGroupBands,
                        TimeSpan maxPunchSeparation
                    )
                {
                    List<SnapGroupBand> applicableBands = new List<SnapGroupBand>();
                    foreach (SnapGroupBand snapBand in snapGroupBands)
                    {
                        if ((maxPunchSeparation >= snapBand.SnapFrom) && (maxPunchSeparation <= snapBand.SnapTo))
                        {
                            applicableBands.Add(snapBand);
                        }
                    }
                    return applicableBands.ToArray();
                }

                /// <summary>
                /// Runs the same band test as Snap, but adds no notes, bonuses or recorded groups.
                /// </summary>
                public bool WouldSnap(
                    ComplexScoringConfig.SnapGroupBand[] snapGroupBands,
                    TimeSpan maxPunchSeparation
                    )
                {
                    return GetApplicableSnapBands(snapGroupBands, maxPunchSeparation).Length > 0;
                }

                /// <summary>
                /// Every matching band adds the snap word and its own bonus or penalty, scaled by
                /// extraMultiplier if given. The group is recorded whenever any band matched, even
                /// if no band carried a bonus, in which case its total is empty. Returns false with
                /// no side effects when nothing matched.
                /// </summary>
                public bool Snap(
                    SplitWorking split,
                    string groupName,
                    ComplexScoringConfig.SnapGroupBand[] snapGroupBands,
                    TimeSpan maxPunchSeparation,
                    decimal? extraMultiplier = null
                    )
                {
                    bool applied = false;

                    List<ResultDetailBase> snapBonuses = new List<ResultDetailBase>();

                    foreach (SnapGroupBand snapBand in GetApplicableSnapBands(snapGroupBands, maxPunchSeparation) )
                    {
                        applied = true;
                        if (!string.IsNullOrEmpty(this.snapWord))
                        {
                            split.AddNote(this.snapWord);
                        }

                        if (snapBand.BonusPenaltyTimeOrPoints != null)
                        {
                            snapBonuses.Add(
                                this.bonusPenaltyOrTimeComponent.ProcessPunch(
                                    split,
                                    null,
                                    snapBand.BonusPenaltyTimeOrPoints,
                                    extraMultiplier
                                    )
                                );
                        }
                    }

                    if (applied)
                    {
                        this.groupsSnappedWithBonusPenalties.Add(
                            groupName,
                            new ResultDetailTotal(split.Result, snapBonuses.ToArray())
                            );
                    }

                    return applied;
                }

                /// <summary>
                /// Counts distinct snapped group names, not matching bands.
                /// </summary>
                public int NumberSnaps
                {
                    get { return this.groupsSnappedWithBonusPenalties.Count; }
                }

                public bool GroupSnapped(
                    string groupName
                    )
                {
                    return this.groupsSnappedWithBonusPenalties.ContainsKey(groupName);
                }

                /// <summary>
                /// Returns null for a group that has not snapped, so callers must check before
                /// using the total.
                /// </summary>
                public ResultDetailTotal GroupBonus(
                    string groupName
                    )
                {
                    if (this.groupsSnappedWithBonusPenalties.ContainsKey(groupName))
                    {
                        return this.groupsSnappedWithBonusPenalties[groupName];
                    }
                    return null;
                }
            }

            /// <summary>
            /// Handles ranking bonuses
            /// </summary>
            private class RankingBonusResultComponent : ResultComponentBase
            {
                private TimeControlResultComponent timeControlComponent = new TimeControlResultComponent();

                private PointsControlResultComponent pointsControlComponent = new PointsControlResultComponent();

                /// <summary>
                /// Does nothing when rankingBonuses is null or the position has no result. Each
                /// bonus whose inclusive range contains the position ordinal gets its own
                /// adjustment split, labelled with the description and position. Example: ranges
                /// 1–1 and 1–3 both match position 1, giving two splits. The returned total holds
                /// whatever the callbacks have added to the list by the time it is built.
                /// </summary>
                public ResultDetailTotal AddRankingBonusSplits(
                    SplitWorking.ResultWorking result,
                    CreateSplitForAdjustmentDelegate createSplitForAdjustment,
                    RankingBonus[] rankingBonuses,
                    string description,
                    Position position,
                    decimal? extraPointsMultiplier = null,
                    bool applyIfLostAllBonus = false
                    )
                {
                    List<ResultDetail> bonuses = new List<ResultDetail>();

                    if (rankingBonuses != null && position.GotResult)
                    {
                        foreach (RankingBonus rankingBonus in rankingBonuses)
                        {
                            if (rankingBonus.PositionFrom <= position.PositionOrdinal && rankingBonus.PositionTo >= position.PositionOrdinal)
                            {
                                createSplitForAdjustment.Invoke(result, description + " - " + position.ToString(), false, (split) =>
                                {
                                    // One ranking bonus can supply both a time control and a
                                    // points control, and both are recorded on the same split.
                                    if (rankingBonus.TimeControl != null)
                                    {
                                        bonuses.Add(this.timeControlComponent.ProcessPunch(
                                            split, null, rankingBonus.TimeControl));
                                    }

                                    if (rankingBonus.PointsControl != null)
                                    {
                                        // Only the points control receives the extra multiplier
                                        // and the flag for applying even after all bonuses were
                                        // lost.
                                        bonuses.Add(
                                            this.pointsControlComponent.ProcessPunch(
                                              split,
                                              rankingBonus.PointsControl,
                                              extraPointsMultiplier,
                                              applyIfLostAllBonus
                                              )
                                            );
                                    }
                                });
                            }
                        }
                    }

                    return new ResultDetailTotal(result, bonuses.ToArray());
                }
            }

            /// <summary>
            /// Handles dice controls
            /// </summary>
            private class DicePointResultComponent : ResultComponentBase
            {
                private OpenBandResultComponent openBandResultComponent = new OpenBandResultComponent();

                /// <summary>
                /// The first control in array order that has no OpenBand or is open between minTime
                /// and maxTime gives the value; later controls are not checked. If none is open,
                /// including when the array is empty, it notes "Not open" and returns null.
                /// </summary>
                public int? GetDiceValue(
                    ComplexScoringConfig.DicePointControl[] dicePointControls,
                    TimeSpan? minTime, 
                    TimeSpan? maxTime,
                    SplitWorking split
                    )
                {
                    foreach (DicePointControl dicePointControl in dicePointControls)
                    {
                        if (dicePointControl.OpenBand == null || this.openBandResultComponent.IsOpen(dicePointControl.OpenBand, minTime, maxTime))
                        {
                            return dicePointControl.Value;
                        }
                    }
                    split.AddNote("Not open");
                    return null;
                }
            }

            /// <summary>
            /// Handles spelling controls
            /// </summary>
            private class SpellingResultComponent : ResultComponentBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                /// <summary>
                /// Letters gathered since the last word check; every check resets it, whether the
                /// word was right or wrong.
                /// </summary>
                private string currentWord;

                public SpellingResultComponent()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.currentWord = string.Empty;
                }

                public void AddLetter(
                        SplitWorking split,
                        ComplexScoringConfig.SpellingLetterControl letter
                    )
                {
                    this.currentWord += letter.Letter;
                    split.AddNote(letter.Letter);
                }

                /// <summary>
                /// The comparison ignores case, so "Cat" matches a check word of "cAT". On a
                /// mismatch the attempted letters are noted and the optional incorrect penalty is
                /// applied; the detail returned by ProcessPunch is not stored. Either way the word
                /// starts empty again.
                /// </summary>
                public bool CheckWord(
                        SplitWorking split,
                        ComplexScoringConfig.SpellingCheckControl check
                    )
                {
                    if (string.Compare(check.Word, this.currentWord, true) == 0)
                    {
                        split.AddNote("\"" + check.Word + "\" correct");
                        this.currentWord = string.Empty;
                        return true;
                    }

                    split.AddNote("\"" + this.currentWord + "\" incorrect");

                    if (check.Incorrect != null && check.Incorrect.BonusPenaltyTimeOrPoints != null)
                    {
                        this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                            split,
                            null,
                            check.Incorrect.BonusPenaltyTimeOrPoints
                            );
                    }

                    this.currentWord = string.Empty;
                    return false;
                }
            }

            /// <summary>
            /// Handles role controls
            /// </summary>
            private class RoleResultComponent : ResultComponentBase
            {
                /// <summary>
                /// One entry per competitor passed to the constructor, holding null until a role is
                /// selected. Looking up any other competitor throws KeyNotFoundException.
                /// </summary>
                private Dictionary<PunchCompetitor, string> roles;

                /// <summary>
                /// Role result component constructor
                /// </summary>
                /// <param name="punchCompetitors">All the competitors in the competition</param>
                public RoleResultComponent(PunchCompetitor[] punchCompetitors)
                {
                    this.roles = new Dictionary<PunchCompetitor, string>();
                    foreach (PunchCompetitor punchComp in punchCompetitors)
                    {
                        // Add throws if the same competitor appears twice in the array.
                        this.roles.Add(punchComp, null);
                    }
                }

                /// <summary>
                /// The check applies only when the course has FixedRolesSettings. The selection is
                /// invalid if the competitor already has a role, or if the role configured on this
                /// split's course control has already reached its MaxNumber. Each failure adds its
                /// error note only when that text is non-empty. Example: MaxNumber 2 with two
                /// competitors already holding the role makes the selection invalid.
                /// </summary>
                public bool InvalidRoleSelection(
                        SplitWorking split,
                        PunchCompetitor comp,
                        Role role
                    )
                {
                    bool invalid = false;

                    if (split.Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings != null)
                    {
                        if (!string.IsNullOrEmpty(this.roles[comp]))
                        {
                            // Already got a role
                            if (!string.IsNullOrEmpty(split.Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings.GotRoleAlreadyError))
                            {
                                split.AddNote(split.Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings.GotRoleAlreadyError);
                            }
                            invalid = true;
                        }
                        if (split.Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings.FixedRole != null)
                        {
                            // Only the first fixed role whose name matches is considered; every
                            // branch inside leaves the loop.
                            foreach (FixedRolesSettingsFixedRole fixedRole in split.Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings.FixedRole)
                            {
                                if (fixedRole.Role.Name == split.CourseControl.ComplexScoringConfig.RoleSelection.Role.Name)
                                {
                                    // Fixed rule about this role
                                    if (fixedRole.MaxNumber == null)
                                    {
                                        // No maximum allowed - no problem
                                        break;
                                    }
                                    // Count number of competitors who have already allocated this role
                                    int countAlreadyAllocated = 0;
                                    // Counts all competitors holding this role name, including the
                                    // current one if it already holds it.
                                    foreach (string competitorRole in this.roles.Values)
                                    {
                                        if (!string.IsNullOrEmpty(competitorRole))
                                        {
                                            if (competitorRole == fixedRole.Role.Name)
                                            {
                                                countAlreadyAllocated ++;
                                            }
                                        }
                                    }

                                    // Being under the limit allows the selection. Example:
                                    // MaxNumber 2 with one holder already gives a count of 1, so
                                    // it is allowed.
                                    if (countAlreadyAllocated < fixedRole.MaxNumber)
                                    {
                                        break;
                                    }


                                    if (!string.IsNullOrEmpty(split.Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings.RoleAssignedToOtherError))
                                    {
                                        split.AddNote(split.Result.CourseVariant.Course.ComplexScoringConfig.FixedRolesSettings.RoleAssignedToOtherError);
                                    }

                                    invalid = true;

                                    break;
                                }
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Overwrites any earlier role without checking; InvalidRoleSelection is where a
                /// selection is checked.
                /// </summary>
                public void RoleSelection(
                        PunchCompetitor comp,
                        Role role
                    )
                {
                    this.roles[comp] = role.Name;
                }

                public bool CompetitorHasRole(
                    PunchCompetitor comp
                    )
                {
                    return !string.IsNullOrEmpty(this.roles[comp]);
                }

                /// <summary>
                /// A competitor with no role is never the given role, whatever the role's name.
                /// </summary>
                public bool CompetitorIsRole(
                    PunchCompetitor comp,
                    Role role
                    )
                {
                    return !string.IsNullOrEmpty(this.roles[comp]) && role.Name == this.roles[comp];
                }
            }

            /// <summary>
            /// Processes the start
            /// </summary>
            private class StartResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Created in InitaliseStorage, which must therefore run before ProcessPunch.
                /// </summary>
                private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;

                /// <summary>
                /// Set once a start control is punched, and used to decide whether finish punches
                /// get a time note.
                /// </summary>
                private bool didPunchingStart;

                public StartResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// The processor is used only when at least one control on the course variant has a
                /// StartControl configuration.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl courseControl in this.Result.CourseVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.StartControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Resets the state for each result, so a start punched in an earlier result does
                /// not carry over.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.timeLimitBonusOrPenaltyResultComponent = new TimeLimitBonusOrPenaltyResultComponent();
                    this.didPunchingStart = false;
                }

                /// <summary>
                /// This processor never marks a split invalid.
                /// </summary>
                public override bool IsInvalid(
                        SplitWorking split
                    )
                {
                    return false;
                }

                /// <summary>
                /// Only valid splits with a punch are handled, in punch order. A start punch notes
                /// its time of day and may compare it with the allocated start time. A finish punch
                /// gets a time note only if a start was punched earlier in the order.
                /// </summary>
                public override void ProcessPunch(
                        SplitWorking split
                    )
                {
                    if (!split.Invalid && split.Punch != null)
                    {
                        if (split.CourseControl.ComplexScoringConfig.StartControl != null)
                        {
                            split.AddNote(this.Result.CourseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, false));
                            this.didPunchingStart = true;

                            if (split.CourseControl.ComplexScoringConfig.StartControl.AllocatedTimeComparison != null && split.TimeOfDay.HasValue)
                            {
                                EntryEvent entryEvent = this.Result.Entry as EntryEvent;
                                // Entries that are not EntryEvent, or that have no allocated start
                                // time, get a "not set!" note and no bonus or penalty.
                                if (entryEvent == null || entryEvent.AllocatedStartTime == null)
                                {
                                    split.AddNote(split.CourseControl.ComplexScoringConfig.StartControl.AllocatedTimeComparison.Description + " not set!");
                                }
                                else
                                {
                                    split.AddNote(split.CourseControl.ComplexScoringConfig.StartControl.AllocatedTimeComparison.Description + " " + this.Result.CourseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, entryEvent.AllocatedStartTime, false));

                                    // Positive when the punch is later than the allocated start
                                    // and negative when it is earlier. Example: punch 10:05 with
                                    // allocated 10:00 gives 5:00 late.
                                    TimeSpan timeLate = split.TimeOfDay.Value - entryEvent.AllocatedStartTime.Value;

                                    if (split.CourseControl.ComplexScoringConfig.StartControl.AllocatedTimeComparison.TimeLimitBonusOrPenalty != null)
                                    {
                                        this.timeLimitBonusOrPenaltyResultComponent.ApplyBonusesOrPenalties(
                                            split, 
                                            split.CourseControl.ComplexScoringConfig.StartControl.AllocatedTimeComparison.TimeLimitBonusOrPenalty,
                                            timeLate,
                                            TimeSpan.Zero
                                            );
                                    }
                                }
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.FinishControl != null && this.didPunchingStart)
                        {
                            split.AddNote(this.Result.CourseVariant.Course.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, false));
                        }
                    }
                }
            }

            /// <summary>
            /// Processes the timeout controls
            /// </summary>
            private partial class TimeoutResultProcessor : ResultProcessorBase
            {
                private TimeoutComponent timeoutComponent;

                private TimeLimitBonusOrPenaltyResultComponent timeLimitBonusOrPenaltyResultComponent;

                private TimeSpan totalTimeout;

                private Dictionary<int, TimeSpan?> timeoutTimes;

                /// <summary>
                /// Only passes the result to the base processor; no fields are set here.
                /// </summary>
                public TimeoutResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                }
            }
        }
    }
}
