/*
 * Scores an entry's punches under several complex course scoring schemes: snooker-style ordered
 * potting, synchronised visits across team groups, bonuses that depend on the visit number and the
 * points held at that visit, start and finish rules for consultancy challenges, and export columns
 * for takeovers, alliances and regions. The processors follow the lifecycle of their base class.
 * ProcessorApplies decides whether the course uses the scheme, and InitaliseStorage resets the
 * per-result state. IsInvalid and ProcessPunch then run for each split in punch order. After-punch
 * hooks add adjustment splits, and ExportColumns reads the accumulated state. Results depend on
 * punch order, and InitaliseStorage must run before any punch is processed.
 */
namespace GaldaVio.SiTimingBase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Drawing;

    using GaldaVio.Base;
    using GaldaVio.GPS;
    using GaldaVio.Constants;

    public static partial class CalculatedResult
    {
        #region ResultProcessorContainerComplex

        private static partial class ResultProcessorContainerComplex
        {
            #region TakeoverOrAllianceSettingsResultProcessor

            private partial class TakeoverOrAllianceSettingsResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Builds the takeover and alliance export columns by walking the configured
                /// takeover items and regions in their configured order, so the column layout is
                /// the same for every entry whatever happened. Each item gets a "Y" or empty
                /// takeover flag, then its bonus detail columns, then an alliance flag. The bonus
                /// detail is passed as null when that takeover was not made, so its columns still
                /// appear for every entry.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsTakeoverOrAllianceItem takeover in this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverOrAllianceItem)
                    {
                        columns.Add(new ExportColumnString(entry, this.takeoversMadeWithBonuses.ContainsKey(takeover.Number) ? "Y" : string.Empty, takeover.Number.ToString() + " " + this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName));
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, this.takeoversMadeWithBonuses.ContainsKey(takeover.Number) ? this.takeoversMadeWithBonuses[takeover.Number] : null, takeover.Number.ToString() + " " + this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName + " Bonus", false));
                        columns.Add(new ExportColumnString(entry, this.alliancesMade.Contains(takeover.Number) ? "Y" : string.Empty, takeover.Number.ToString() + " " + this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName));
                    }

                    // The counts come from the sizes of the stored collections, not from the list
                    // of configured items.
                    columns.Add(new ExportColumnInt(entry, this.takeoversMadeWithBonuses.Count, this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName + " Count"));
                    columns.Add(new ExportColumnInt(entry, this.alliancesMade.Count, this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.AllianceName + " Count"));

                    foreach (ComplexScoringConfig.TakeoverOrAllianceSettingsRegion region in this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.Region)
                    {
                        columns.Add(new ExportColumnString(entry, this.regionalBonuses.ContainsKey(region.Name) ? "Y" : string.Empty, region.Name));
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, this.regionalBonuses.ContainsKey(region.Name) ? this.regionalBonuses[region.Name] : null, region.Name + " Bonus", false));
                    }

                    // Alliances hold no bonus detail, so only takeover and regional bonuses feed
                    // the combined total.
                    List<ResultDetailBase> allBonuses = new List<ResultDetailBase>();

                    foreach (ResultDetailTotal total in this.takeoversMadeWithBonuses.Values)
                    {
                        allBonuses.Add(total);
                    }

                    foreach (ResultDetailTotal total in this.regionalBonuses.Values)
                    {
                        allBonuses.Add(total);
                    }

                    // The takeover and regional details are wrapped in one ResultDetailTotal, so
                    // the total columns show their sum under a single label.
                    columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, new ResultDetailTotal(this.Result, allBonuses.ToArray()), "Total " + this.Result.CourseVariant.Course.ComplexScoringConfig.TakeoverOrAllianceSettings.TakeoverName + " Bonus", false));

                    return columns.ToArray();
                }
            }

            #endregion

            #region SnookerResultProcessor

            /// <summary>
            /// Applies snooker rules to punches at controls that have a snooker configuration.
            /// Before the colour sequence starts, each colour must directly follow a red, and a red
            /// may not directly follow a red when a colour is required after a red. The sequence
            /// starts when white is potted, or, if the course has no white, when a colour is potted
            /// with no reds left. From then on colours must come in the order of the SnookerColour
            /// enum.
            /// </summary>
            private class SnookerResultProcessor : ResultProcessorBase
            {
                private VisitedBeforeComponent visitedBeforeComponent;
                private OpenBandResultComponent openBandComponent;
                private RankingPointsToTimeResultComponent highestBreakRankingComponent;
                /// <summary>
                /// Null means the colour sequence phase has not started. In that phase a colour is
                /// legal only straight after a red.
                /// </summary>
                private ComplexScoringConfig.SnookerColour? nextInColourSequence;
                private ComplexScoringConfig.SnookerColour? lastBallPotted;
                /// <summary>
                /// Sum of points scored since the last foul. A foul sets it back to zero, and
                /// highestBreak keeps the largest value it has reached.
                /// </summary>
                private decimal currentBreak;
                private decimal highestBreak;
                /// <summary>
                /// Set by each foul and cleared by each scored ball, so a run of fouls in a row is
                /// penalised only once.
                /// </summary>
                private bool lastShotWasFoul;
                private bool whiteExists;
                /// <summary>
                /// Set to the number of red controls on the variant and reduced by one for each
                /// scored red. Reaching zero lets a course without a white start the colour
                /// sequence.
                /// </summary>
                private int numberRedsLeft;
                private bool requireColourAfterRed;
                private bool foulShotInvalid;
                /// <summary>
                /// Null means fouls carry no penalty points, although they still reset the break.
                /// </summary>
                private decimal? foulShotMinimum;
                private ComplexScoringConfig.SnookerSettingsHighestBreakRanking highestBreakRanking;


                public SnookerResultProcessor(CalculatedResult.SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                /// <summary>
                /// True as soon as any control on the variant carries a snooker configuration.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in this.Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.SnookerControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Clears the break and sequence state, then reads the course layout: whether any
                /// white control exists and how many red controls there are. If the course has no
                /// SnookerSettings, these defaults hold: a colour is required after a red, fouls
                /// invalidate the punch, there is no foul penalty and there is no highest-break
                /// ranking.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.visitedBeforeComponent = new VisitedBeforeComponent();
                    this.openBandComponent = new OpenBandResultComponent();
                    this.highestBreakRankingComponent = null;
                    this.nextInColourSequence = null;
                    this.lastBallPotted = null;
                    this.currentBreak = 0;
                    this.highestBreak = 0;
                    this.lastShotWasFoul = false;
                    this.whiteExists = false;
                    this.numberRedsLeft = 0;
                    // Several white controls only set the flag once. Each red control adds one, so
                    // three red controls give numberRedsLeft = 3.
                    foreach (CourseControl control in this.Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.SnookerControl != null)
                        {
                            switch (control.ComplexScoringConfig.SnookerControl.Colour)
                            {
                                case ComplexScoringConfig.SnookerColour.White:
                                    this.whiteExists = true;
                                    break;

                                case ComplexScoringConfig.SnookerColour.Red:
                                    this.numberRedsLeft++;
                                    break;
                            }
                        }
                    }

                    this.requireColourAfterRed = true;
                    this.foulShotInvalid = true;
                    this.foulShotMinimum = null;
                    this.highestBreakRanking = null;
                    if (this.Result.CourseVariant.Course.ComplexScoringConfig.SnookerSettings != null)
                    {
                        this.requireColourAfterRed = this.Result.CourseVariant.Course.ComplexScoringConfig.SnookerSettings.RequireColourAfterRed;
                        this.foulShotInvalid = this.Result.CourseVariant.Course.ComplexScoringConfig.SnookerSettings.FoulShotInvalid;
                        this.foulShotMinimum = this.Result.CourseVariant.Course.ComplexScoringConfig.SnookerSettings.FoulShotMinimum;
                        this.highestBreakRanking = this.Result.CourseVariant.Course.ComplexScoringConfig.SnookerSettings.HighestBreakRanking;
                    }
                }

                /// <summary>
                /// Judges whether the punch breaks the rules against the current state, without
                /// recording the visit. Some fouls also apply a penalty and reset the break through
                /// AddFoulIfApplicable. It returns false for controls that are not snooker
                /// controls. Because of these side effects it runs in only one place per mode:
                /// IsInvalid calls it when fouls invalidate punches, and ProcessPunch calls it
                /// otherwise.
                /// </summary>
                private bool FoulShot(CalculatedResult.SplitWorking split)
                {
                    bool foul = false;
                    if (split.CourseControl.ComplexScoringConfig.SnookerControl != null)
                    {
                        switch (split.CourseControl.ComplexScoringConfig.SnookerControl.Colour)
                        {
                            case ComplexScoringConfig.SnookerColour.White:
                                // A repeated white only adds a note; it neither penalises nor
                                // resets the break.
                                if (this.visitedBeforeComponent.VisitedBefore(split.CourseControl))
                                {
                                    split.AddNote("Visited before");
                                    foul = true;
                                }

                                break;

                            case ComplexScoringConfig.SnookerColour.Red:
                                // A repeated red breaks out at once, so it is not also checked
                                // against the previous ball and gets no penalty from this path.
                                if (this.visitedBeforeComponent.VisitedBefore(split.CourseControl))
                                {
                                    split.AddNote("Visited before");
                                    foul = true;
                                    break;
                                }

                                // For example, with a colour required after a red, red then red
                                // makes the second red a foul that is penalised and resets the
                                // break.
                                if (this.lastBallPotted.HasValue && this.lastBallPotted.Value == ComplexScoringConfig.SnookerColour.Red && this.requireColourAfterRed)
                                {
                                    split.AddNote("No colour potted");
                                    foul = true;
                                    AddFoulIfApplicable(split);
                                    break;
                                }

                                break;

                            default:
                                // Once the sequence phase has started, only the colour currently
                                // expected is legal.
                                if (this.nextInColourSequence.HasValue)
                                {
                                    // When no colour is required after a red and the last scored
                                    // ball was yellow, any non-yellow colour makes Green the
                                    // expected colour, so this punch is legal only if it is green.
                                    if (!this.requireColourAfterRed && this.lastBallPotted.HasValue && this.lastBallPotted.Value == ComplexScoringConfig.SnookerColour.Yellow && split.CourseControl.ComplexScoringConfig.SnookerControl.Colour != ComplexScoringConfig.SnookerColour.Yellow)
                                    {
                                        this.nextInColourSequence = ComplexScoringConfig.SnookerColour.Green;
                                    }

                                    if (split.CourseControl.ComplexScoringConfig.SnookerControl.Colour != this.nextInColourSequence.Value)
                                    {
                                        split.AddNote("Not " + CommonFunctions.FormatEnumName(this.nextInColourSequence.Value.ToString()));
                                        foul = true;
                                        AddFoulIfApplicable(split);
                                    }
                                }
                                else if (!this.lastBallPotted.HasValue || this.lastBallPotted.Value != ComplexScoringConfig.SnookerColour.Red)
                                {
                                    split.AddNote("No red potted");
                                    foul = true;
                                    AddFoulIfApplicable(split);
                                }

                                break;
                        }
                    }

                    return foul;
                }

                /// <summary>
                /// Runs the foul check only when fouls invalidate punches. Otherwise it returns
                /// false, and ProcessPunch checks for fouls itself and simply does not score the
                /// ball.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return this.foulShotInvalid && FoulShot(split);
                }

                /// <summary>
                /// Records a foul. Penalty points go into the control's points set only when a
                /// minimum is configured and the previous shot was not a foul, and the penalty is
                /// the ball's points raised to at least that minimum. For example, a ball worth 2
                /// with a minimum of 4 gives a penalty of 4, and a ball worth 5 gives 5. The break
                /// reset and the foul flag are applied in every case.
                /// </summary>
                private void AddFoulIfApplicable(CalculatedResult.SplitWorking split)
                {
                    if (this.foulShotMinimum.HasValue && this.lastShotWasFoul == false)
                    {
                        decimal points = Points(split.CourseControl.ComplexScoringConfig.SnookerControl);
                        if (points < foulShotMinimum)
                        {
                            points = this.foulShotMinimum.Value;
                        }

                        new ResultDetail(split, null).AddPenaltyPoints(split.CourseControl.ComplexScoringConfig.SnookerControl.PointsSetNumber, points);
                    }

                    this.currentBreak = 0;
                    this.lastShotWasFoul = true;
                }

                /// <summary>
                /// Configured points take priority. Without them, the underlying numeric value of
                /// the colour enum is used as the score.
                /// </summary>
                private decimal Points(GaldaVio.SiTimingBase.ComplexScoringConfig.SnookerControl snookerControl)
                {
                    if (snookerControl.Points != null)
                    {
                        return snookerControl.Points.Value;
                    }

                    return (decimal)snookerControl.Colour;
                }

                /// <summary>
                /// Scores a punch that is valid and not a foul. The short-circuit keeps FoulShot,
                /// with its side effects, from running here when fouls invalidate punches, because
                /// IsInvalid runs it in that mode. Controls without a snooker configuration pass
                /// through and change nothing.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (split.Invalid == false)
                    {
                        if (this.foulShotInvalid || FoulShot(split) == false)
                        {
                            if (split.CourseControl.ComplexScoringConfig.SnookerControl != null)
                            {
                                if (split.CourseControl.ComplexScoringConfig.SnookerControl.OpenBand != null)
                                {
                                    // Outside the open band the punch is noted "Closed" and
                                    // returns before scoring. The break, the red count, the
                                    // sequence and lastBallPotted all stay as they were.
                                    if (!this.openBandComponent.IsOpen(split.CourseControl.ComplexScoringConfig.SnookerControl.OpenBand, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max)))
                                    {
                                        split.AddNote("Closed");
                                        return;
                                    }
                                }

                                decimal points = Points(split.CourseControl.ComplexScoringConfig.SnookerControl);

                                new ResultDetail(split, null).AddPoints(split.CourseControl.ComplexScoringConfig.SnookerControl.PointsSetNumber, points);
                                // For example, a red worth 1 followed by a colour worth 3 makes
                                // the break 4. highestBreak then stays at 4 until a later break
                                // goes above it.
                                this.currentBreak += points;
                                this.lastShotWasFoul = false;

                                this.highestBreak = Math.Max(this.highestBreak, this.currentBreak);

                                switch (split.CourseControl.ComplexScoringConfig.SnookerControl.Colour)
                                {
                                    case ComplexScoringConfig.SnookerColour.White:
                                        // Only white and red visits are recorded, so only they can
                                        // later be "Visited before"; colours can be potted again
                                        // and again.
                                        this.visitedBeforeComponent.AddControlVisit(split.CourseControl);
                                        // Potting white starts the colour sequence at Yellow,
                                        // whatever reds remain.
                                        this.nextInColourSequence = ComplexScoringConfig.SnookerColour.Yellow;
                                        break;

                                    case ComplexScoringConfig.SnookerColour.Red:
                                        this.visitedBeforeComponent.AddControlVisit(split.CourseControl);
                                        this.numberRedsLeft--;
                                        break;

                                    default:
                                        if (this.nextInColourSequence.HasValue)
                                        {
                                            // Moves the expected colour to the next enum member.
                                            // The punch passed the sequence check, so the expected
                                            // colour equals the colour just potted.
                                            this.nextInColourSequence++;
                                        }
                                        else
                                        {
                                            // Without a white, the sequence starts once no reds
                                            // remain. With two red controls, for example, the
                                            // colour potted after the second red makes Yellow the
                                            // expected colour.
                                            if (!this.whiteExists && this.numberRedsLeft == 0)
                                            {
                                                this.nextInColourSequence = ComplexScoringConfig.SnookerColour.Yellow;
                                            }
                                        }

                                        break;
                                }

                                // Updated only for scored punches, so a foul or a closed punch
                                // does not change what the next rule check compares against.
                                this.lastBallPotted = split.CourseControl.ComplexScoringConfig.SnookerControl.Colour;
                            }
                        }
                    }
                }

                /// <summary>
                /// When a highest-break ranking is configured, adds an adjustment split noting the
                /// entry's highest break and "Ranked later", then registers the break with the
                /// ranking coordinator, which compares entries and converts rank into bonus time.
                /// This is skipped when the entry lost all bonus, unless ApplyIfLostAllBonus is
                /// set.
                /// </summary>
                public override void AfterAllPunches2(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches2(getSplitTotal, createSplitForAdjustment);

                    if (this.highestBreakRanking != null)
                    {
                        if (this.highestBreakRanking.ApplyIfLostAllBonus == true || getSplitTotal().ResultDetailTotals.LostAllBonus == false)
                        {
                            createSplitForAdjustment(Result, "Highest Break", false, split =>
                            {
                                split.AddNote(this.highestBreak.ToString());
                                split.AddNote("Ranked later");
                            });

                            this.highestBreakRankingComponent = RankingPointsToTimeResultComponent.AddToRankingCoordinator(Result, "Highest Break", this.highestBreakRanking.RankingNo, false, this.highestBreakRanking.RankingBonusTime, this.highestBreak);
                        }
                    }
                }

                /// <summary>
                /// The highest-break columns appear only when a ranking is configured. The bonus
                /// passed is null when no ranking was registered for this entry.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    if (this.highestBreakRanking != null)
                    {
                        exportColumns.Add(new ExportColumnString(entryEvent, this.highestBreak.ToString(), "Highest Break"));
                        exportColumns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entryEvent, this.highestBreakRankingComponent != null ? this.highestBreakRankingComponent.Bonus : null, "Highest Break Bonus", false));
                    }

                    return exportColumns.ToArray();
                }
            }

            #endregion

            #region EntrySequenceResultProcessor

            /// <summary>
            /// Rewards synchronised visits. Controls belong to named groups, and a control name
            /// counts as matched when every group visits it at the same position in that group's
            /// own visit order. Each match can earn a bonus, and the number of distinct matched
            /// names can earn a range bonus or penalty after all punches.
            /// </summary>
            private class EntrySequenceResultProcessor : ResultProcessorBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                /// <summary>
                /// Maps each group to the control names it has visited in order. Only valid punches
                /// are added.
                /// </summary>
                private Dictionary<string, List<string>> groupToVisits;
                /// <summary>
                /// Maps each configured control name to whether it has ever matched across all
                /// groups.
                /// </summary>
                private Dictionary<string, bool> controlNameToMatches;
                /// <summary>
                /// Collects the bonus from each matching punch and the total-match range bonus;
                /// their sum is exported as "Sync Bonus".
                /// </summary>
                private List<ResultDetailBase> allBonuses;
                private ResultDetailBase totalMatchBonus;

                public EntrySequenceResultProcessor(CalculatedResult.SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    // Applies whenever the course has team sequence settings, even if no control
                    // carries a team sequence configuration.
                    get { return !(Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings == null); }
                }

                /// <summary>
                /// Creates every group list and every control name entry up front, so ProcessPunch
                /// can index them without checks and the export lists every name, matched or not.
                /// Controls that share a group or a name are added once.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    this.groupToVisits = new Dictionary<string, List<string>>();
                    this.controlNameToMatches = new Dictionary<string, bool>();
                    this.allBonuses = new List<ResultDetailBase>();
                    this.totalMatchBonus = null;
                    foreach (CourseControl control in this.Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.TeamSequenceControl != null)
                        {
                            if (!this.groupToVisits.ContainsKey(control.ComplexScoringConfig.TeamSequenceControl.GroupName))
                            {
                                this.groupToVisits.Add(control.ComplexScoringConfig.TeamSequenceControl.GroupName, new List<string>());
                            }

                            if (!this.controlNameToMatches.ContainsKey(control.ComplexScoringConfig.TeamSequenceControl.ControlName))
                            {
                                this.controlNameToMatches.Add(control.ComplexScoringConfig.TeamSequenceControl.ControlName, false);
                            }
                        }
                    }
                }

                /// <summary>
                /// Synchronisation never makes a punch invalid; it only adds bonuses.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Appends the control name to its group's list and takes this visit's zero-based
                /// position in that group. It then checks whether every group holds the same name
                /// at that position.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.TeamSequenceControl != null)
                        {
                            this.groupToVisits[split.CourseControl.ComplexScoringConfig.TeamSequenceControl.GroupName].Add(split.CourseControl.ComplexScoringConfig.TeamSequenceControl.ControlName);
                            int visitNo = this.groupToVisits[split.CourseControl.ComplexScoringConfig.TeamSequenceControl.GroupName].Count - 1;

                            bool match = true;
                            // The check covers every group, including the punch's own. A group
                            // with fewer visits means no match yet, so a match is found only at
                            // the punch that fills the position in the last group. For example,
                            // with groups A and B: A visits P, and no match is found because B is
                            // empty; B then visits P, position 0 holds P in both, and P matches.
                            // With a single group, every valid punch matches.
                            foreach (string groupName in this.groupToVisits.Keys)
                            {
                                if (this.groupToVisits[groupName].Count <= visitNo || this.groupToVisits[groupName][visitNo] != split.CourseControl.ComplexScoringConfig.TeamSequenceControl.ControlName)
                                {
                                    match = false;
                                    break;
                                }
                            }

                            if (match)
                            {
                                this.controlNameToMatches[split.CourseControl.ComplexScoringConfig.TeamSequenceControl.ControlName] = true;
                                // The match bonus is added for each matching punch. A name that
                                // matches at several positions earns several bonuses but counts
                                // once in TotalMatches.
                                if (this.Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings.Match != null)
                                {
                                    this.allBonuses.Add(this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, split.CourseControl, this.Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings.Match.BonusPenaltyTimeOrPoints));
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Counts the distinct control names that have matched, not the matching punches.
                /// </summary>
                private int TotalMatches
                {
                    get
                    {
                        int matches = 0;
                        foreach (bool match in this.controlNameToMatches.Values)
                        {
                            if (match)
                            {
                                matches++;
                            }
                        }

                        return matches;
                    }
                }

                /// <summary>
                /// Turns the distinct match count into a range bonus or penalty through adjustment
                /// splits under the configured label. It keeps the result for the export columns
                /// and for the combined total.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if (this.Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches != null)
                    {
                        ResultDetailBase bonus = this.bonusPenaltyRangeResultComponent.AddRangeSplits(Result, createSplitForAdjustment, this.Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches.BonusPenaltyRange, TotalMatches, this.Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches.Label);
                        this.allBonuses.Add(bonus);
                        this.totalMatchBonus = bonus;
                    }
                }

                /// <summary>
                /// Exports, for each control name in dictionary order, whether it matched (as the
                /// bool's text), then the total-match bonus, the distinct match count as "Num Sync"
                /// and the sum of all sync bonuses.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (string name in this.controlNameToMatches.Keys)
                    {
                        columns.Add(new ExportColumnString(entry, this.controlNameToMatches[name].ToString(), name));
                    }

                    if (this.Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches != null)
                    {
                        columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, this.totalMatchBonus, this.Result.CourseVariant.Course.ComplexScoringConfig.TeamSequenceSettings.TotalMatches.Label, false));
                    }

                    columns.Add(new ExportColumnInt(entry, this.TotalMatches, "Num Sync"));
                    columns.AddRange(CalculatedResult.ExportColumnResultDetail.CreateExportColumns(this.Result.CourseVariant.Course, entry, new ResultDetailTotal(this.Result, this.allBonuses.ToArray()), "Sync Bonus", false));

                    return columns.ToArray();
                }
            }

            #endregion

            #region BonusPerVisitPerPointsProcessor

            /// <summary>
            /// Gives bonuses by visit number: on the Nth valid visit to a configured control, the
            /// range bonus set for visit N is worked out from the points total the split already
            /// holds in the configured points set.
            /// </summary>
            private class BonusPerVisitPerPointsProcessor : ResultProcessorBase
            {
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                /// <summary>
                /// Counts valid visits for each configured control, keyed by the CourseControl
                /// instance.
                /// </summary>
                private Dictionary<CourseControl, int> visitsPerControl;

                public BonusPerVisitPerPointsProcessor(CalculatedResult.SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl control in this.Result.CourseVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.BonusPerVisitPerPointsControl != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                /// <summary>
                /// Gives each configured control a count of zero, so ProcessPunch and ExportColumns
                /// can index the dictionary directly.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    this.visitsPerControl = new Dictionary<CourseControl,int>();
                    foreach (CourseControl control in this.Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.BonusPerVisitPerPointsControl != null)
                        {
                            this.visitsPerControl.Add(control, 0);
                        }
                    }
                }

                /// <summary>
                /// Visits never make a punch invalid; the count and bonus only apply to valid
                /// punches.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Reads the split's running points total for the configured set, using 0 when
                /// there is none, and counts the visit. Then it applies the range bonus of the
                /// first Visit entry whose number equals the new count. For example, a second visit
                /// holding 30 points applies the VisitNumber 2 range at 30. A visit number with no
                /// entry gets nothing.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.BonusPerVisitPerPointsControl != null)
                        {
                            decimal points = split.ResultDetailTotals.GetPointsTotal(split.CourseControl.ComplexScoringConfig.BonusPerVisitPerPointsControl.PointsSetNumber) ?? 0;

                            this.visitsPerControl[split.CourseControl]++;

                            foreach (ComplexScoringConfig.BonusPerVisitPerPointsControlVisit visit in split.CourseControl.ComplexScoringConfig.BonusPerVisitPerPointsControl.Visit)
                            {
                                if (visit.VisitNumber == this.visitsPerControl[split.CourseControl])
                                {
                                    this.bonusPenaltyRangeResultComponent.AddRangeResultToCurrentSplit(split, visit.BonusPenaltyRange, points);
                                    break;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Exports one column for each configured control, named by its long control name.
                /// The column holds the label of the Visit entry that matches the final visit
                /// count, or is empty when none matches. Only the final count is reported: a
                /// control visited three times shows entry 3's label even if entry 1 gave a bonus
                /// earlier.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    string bonusText;

                    foreach (CourseControl control in this.Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.BonusPerVisitPerPointsControl != null)
                        {
                            bonusText = string.Empty;
                            foreach (ComplexScoringConfig.BonusPerVisitPerPointsControlVisit visit in control.ComplexScoringConfig.BonusPerVisitPerPointsControl.Visit)
                            {
                                if (visit.VisitNumber == this.visitsPerControl[control])
                                {
                                    bonusText = visit.PrintOnResultsLabel;
                                    break;
                                }
                            }

                            columns.Add(new ExportColumnString(entry, bonusText, this.Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(control)));
                        }
                    }

                    return columns.ToArray();
                }
            }

            #endregion

            #region ConsultancyChallengeResultProcessor

            private partial class ConsultancyChallengeResultProcessor : ResultProcessorBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Set to Analyst whenever storage is initialised.
                /// </summary>
                private ComplexScoringConfig.ConsultancyChallengeLevel currentSelectedLevel;
                /// <summary>
                /// Number of the challenge now in progress; null when none is open. A new start is
                /// allowed only while it is null.
                /// </summary>
                private int? currentChallenge;
                private ComplexScoringConfig.ConsultancyChallengeLevel? currentChallengeLevel;
                private bool currentChallengeDoubleStarted;
                /// <summary>
                /// Keyed by challenge number. The presence of a key stops that challenge from being
                /// started again.
                /// </summary>
                private Dictionary<int, ResultDetailTotal> challengesAttemptedWithBonus;

                public ConsultancyChallengeResultProcessor(CalculatedResult.SplitWorking.ResultWorking result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return !(Result.CourseVariant.Course.ComplexScoringConfig.ConsultancyChallengeSettings == null); }
                }

                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.currentSelectedLevel = ComplexScoringConfig.ConsultancyChallengeLevel.Analyst;
                    this.currentChallenge = null;
                    this.currentChallengeLevel = null;
                    this.currentChallengeDoubleStarted = false;
                    this.challengesAttemptedWithBonus = new Dictionary<int, ResultDetailTotal>();
                }

                /// <summary>
                /// Checks start and finish order only: it reads the challenge state, adds notes and
                /// never changes the state. A start punch is invalid while a challenge is in
                /// progress ("Already started" for the same number, "Not finished previous" for
                /// another) or when that challenge was already attempted. A control that is only a
                /// finish is invalid unless its challenge is the one in progress.
                /// </summary>
                public override bool IsInvalid(CalculatedResult.SplitWorking split)
                {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl != null)
                    {
                        if (this.currentChallenge.HasValue)
                        {
                            if (this.currentChallenge.Value == split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber)
                            {
                                split.AddNote("Already started");
                            }
                            else
                            {
                                split.AddNote("Not finished previous");
                            }

                            invalid = true;
                        }
                        else if (this.challengesAttemptedWithBonus.ContainsKey(split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber))
                        {
                            split.AddNote("Already attempted");
                            invalid = true;
                        }
                    }

                    // A control that is both a start and a finish is judged only by the start
                    // rules above.
                    if (split.CourseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl != null && split.CourseControl.ComplexScoringConfig.ConsultancyChallengeStartControl == null)
                    {
                        if (!this.currentChallenge.HasValue || this.currentChallenge.Value != split.CourseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber)
                        {
                            split.AddNote("Not started");
                            invalid = true;
                        }
                    }

                    return invalid;
                }
            }

            #endregion
        }

        #endregion
    }
}
