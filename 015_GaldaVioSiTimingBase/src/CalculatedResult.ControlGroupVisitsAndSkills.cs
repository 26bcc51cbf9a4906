/*
 * Applies several complex scoring rules to a competitor's punches. Points are banked at collection
 * controls and paid out at delivery controls. The number of visits to a control group can be
 * capped, and punching the same group twice in a row can be refused. Skills controls and checks
 * are passed on, and time limits run between start and finish controls. A processor reports
 * through ProcessorApplies whether any control on the course variant uses its rule, builds
 * per-result state in InitaliseStorage, judges a punch in IsInvalid and updates its state in
 * ProcessPunch, which reads split.Invalid. The dictionaries and components created in
 * InitaliseStorage are used without null checks, so it must run before the other calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase {
    public static partial class CalculatedResult {
        
        private static partial class ResultProcessorContainerComplex {
            private partial class PendingPointsResultProcessor : ResultProcessorBase {

                /// <summary>
                /// Works only on valid punches and handles three roles in order: a clear control
                /// discards pending collections, a collection control banks points against the
                /// punching cards, and a delivery control pays banked points into a points set.
                /// Because clearing comes first, a control that both clears and collects drops
                /// older pending entries that share a card before it adds its own.
                /// pendingPunchCompetitors and pendingPoints are keyed by collection name and kept
                /// in step; collectionsMadePreviously is never cleared in this method.
                /// </summary>
                public override void ProcessPunch(SplitWorking split) {
                    if (!split.Invalid) {
                        if (split.CourseControl.ComplexScoringConfig.PendingPointsClearControl != null) {
                            // remove any pending which contains a punch that matches the punch of this clear control
                            List<PunchCompetitor> punchCompetitors = new List<PunchCompetitor>(split.PunchCompetitors);
                            // Keys are gathered first and removed afterwards, because removing
                            // from a dictionary while enumerating its Keys throws. A single shared
                            // card is enough to drop an entry: pending stored for cards A and B is
                            // removed by a punch from B alone.
                            List<string> removePending = new List<string>();
                            foreach (string key in pendingPunchCompetitors.Keys) {
                                bool match = false;
                                foreach (PunchCompetitor punch in pendingPunchCompetitors[key]) {
                                    if (punchCompetitors.Contains(punch)) {
                                        match = true;
                                        break;
                                    }
                                }
                                if (match) {
                                    removePending.Add(key);
                                }
                            }
                            // Both dictionaries lose the name together, so a name never keeps
                            // cards without points or points without cards.
                            foreach (string key in removePending) {
                                pendingPunchCompetitors.Remove(key);
                                pendingPoints.Remove(key);
                            }
                        }
                        
                        if (split.CourseControl.ComplexScoringConfig.PendingPointsCollectionControl != null) {
                            // Holds the distinct point values banked on this punch, so each value
                            // is noted once. For example, collections worth 10, 10 and 5 give the
                            // notes "10" and "5".
                            List<decimal> pointsUsed = new List<decimal>();
                            foreach(ComplexScoringConfig.PendingPointsCollectionControl pendingPointsCollectionControl in split.CourseControl.ComplexScoringConfig.PendingPointsCollectionControl) {
                                // A name collects only once per result. Later visits add a note
                                // and bank nothing, even if the earlier pending entry has since
                                // been delivered or cleared.
                                if (collectionsMadePreviously.Contains(pendingPointsCollectionControl.Name)) {
                                    // on this punch only
                                    split.AddNote("Visited before");
                                } else {
                                    // The name is marked as used before the pending check, so it
                                    // counts as collected even when the branch below banks
                                    // nothing.
                                    collectionsMadePreviously.Add(pendingPointsCollectionControl.Name);
                                    if (pendingPunchCompetitors.ContainsKey(pendingPointsCollectionControl.Name)) {
                                        split.AddNote("Already got " + pendingPointsCollectionControl.Name);
                                    } else {
                                        // The split's own PunchCompetitors are stored as the cards
                                        // that a delivery or clear control later compares against.
                                        pendingPunchCompetitors.Add(pendingPointsCollectionControl.Name, split.PunchCompetitors);
                                        pendingPoints.Add(pendingPointsCollectionControl.Name, pendingPointsCollectionControl.Points);
                                        if (!pointsUsed.Contains(pendingPointsCollectionControl.Points)) {
                                            pointsUsed.Add(pendingPointsCollectionControl.Points);
                                        }
                                    }

                                }
                            }

                            foreach (decimal points in pointsUsed) {
                                split.AddNote(points.ToString());
                            }
                        }
                        
                        if (split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl != null) {
                            // collected counts pending entries consumed, plus a nonzero swept
                            // subtotal; it only decides whether NothingPendingNote is shown.
                            int collected = 0;
                            decimal points = 0;
                            // Listed names with nothing pending are skipped silently, so a
                            // delivery control naming several collections pays only the ones
                            // actually banked.
                            foreach (string pendingPointsCollectionControlName in split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.CollectionName) {
                                if (pendingPunchCompetitors.ContainsKey(pendingPointsCollectionControlName)) {
                                    bool matchesCount = true;
                                    bool matchesExact = true;
                                    // Without RequireExactCards both flags stay true, so any
                                    // pending entry is paid and removed whichever cards punch.
                                    // With it, matchesCount turns true if at least one stored card
                                    // is on this punch, and matchesExact stays true only if every
                                    // stored card is.
                                    if (split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.RequireExactCards) {
                                        matchesCount = false;
                                        matchesExact = true;
                                        List<PunchCompetitor> punchCompetitors = new List<PunchCompetitor>(split.PunchCompetitors);
                                        foreach (PunchCompetitor punch in pendingPunchCompetitors[pendingPointsCollectionControlName]) {
                                            if (punchCompetitors.Contains(punch)) {
                                                matchesCount = true;
                                            } else {
                                                matchesExact = false;
                                            }
                                        }
                                    }
                                    
                                    // Example with RequireExactCards and stored cards A and B.
                                    // Delivered by A alone: matchesCount is true and matchesExact
                                    // false, so no points are added, "Missing punch(es)" is noted
                                    // and the entry is removed. Delivered by C alone: both flags
                                    // are false, so the entry stays pending.
                                    if (matchesExact) {
                                        points += pendingPoints[pendingPointsCollectionControlName];
                                    }
                                    // Removal needs only one matching card, so a partial delivery
                                    // forfeits those points instead of waiting for the missing
                                    // card.
                                    if (matchesCount) {
                                        if (!matchesExact) {
                                            split.AddNote("Missing punch(es)");
                                        }
                                        pendingPunchCompetitors.Remove(pendingPointsCollectionControlName);
                                        pendingPoints.Remove(pendingPointsCollectionControlName);
                                        collected++;
                                    }
                                }
                            }
                            
                            // Optionally sweeps the running total of another points set into this
                            // delivery. The total is added to points, subtracted from its own set
                            // through a new ResultDetail on this split, and that set's note is
                            // suppressed. A null or zero total does nothing and is not counted as
                            // collected.
                            if (split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber != null) {
                                decimal? subtotalPoints = split.ResultDetailTotals.GetPointsTotal(split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber.Value);
                                if (subtotalPoints != null && subtotalPoints != 0) {
                                    points += subtotalPoints.Value;
                                    ResultDetail resultDetail = new ResultDetail(split, null);
                                    resultDetail.SubtractPoints(split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber.Value, subtotalPoints.Value);
                                    split.SetPointsSuppressNote(split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.CollectPointsSetNumber.Value);
                                    collected++;
                                }
                            }

                            // The cap applies to the combined sum, after the swept subtotal has
                            // been added. For example, 130 points with a limit of 100 notes "Over
                            // limit lost 30" and delivers 100; sums at or under the limit pass
                            // unchanged.
                            if (split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.PointsDeliveryLimit != null) {
                                if (points > split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.PointsDeliveryLimit) {
                                    decimal over = points - split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.PointsDeliveryLimit.Value;
                                    split.AddNote("Over limit lost " + over.ToString());
                                    points -= over;
                                }
                            }
                            // The delivery set gets an AddPoints call even when the sum is zero.
                            ResultDetail resultDetailDelivery = new ResultDetail(split, null);
                            resultDetailDelivery.AddPoints(split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.PointsSetNumber, points);

                            // The note appears only when nothing was consumed and a note text is
                            // configured.
                            if (collected == 0 && !string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.NothingPendingNote)) {
                                split.AddNote(split.CourseControl.ComplexScoringConfig.PendingPointsDeliveryControl.NothingPendingNote);
                            }


                        }
                    }
                }
            }

            /// <summary>
            /// Caps how many times a named control group may be visited across the whole result.
            /// The count is shared by every control that lists the group.
            /// </summary>
            private class ControlGroupLimitVisitsResultProcessor : ResultProcessorBase {

                /// <summary>
                /// Maps group name to visits counted so far. Keys exist only for groups that have a
                /// ControlGroupLimitVisits on some course control, and each starts at zero.
                /// </summary>
                private Dictionary<string, int> groupVisitCounts;

                public ControlGroupLimitVisitsResultProcessor(SplitWorking.ResultWorking result) : base(result) {
                }

                /// <summary>
                /// True when at least one control on the course variant belongs to a group with a
                /// visit limit; the first match ends the search.
                /// </summary>
                public override bool ProcessorApplies { 
                    get {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls) {
                            if (courseControl.ComplexScoringConfig.ControlGroupControl != null) {
                                foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl) {
                                    if (controlGroupControl.ControlGroupLimitVisits != null) {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// ContainsKey guards the Add, so a group name repeated across controls shares one
                /// counter instead of throwing.
                /// </summary>
                public override void InitaliseStorage() {
                    groupVisitCounts = new Dictionary<string, int>();
                    foreach (CourseControl courseControl in Result.CourseVariant.Controls) {
                        if (courseControl.ComplexScoringConfig.ControlGroupControl != null) {
                            foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl) {
                                if (controlGroupControl.ControlGroupLimitVisits != null) {
                                    if (!groupVisitCounts.ContainsKey(controlGroupControl.GroupName)) {
                                        groupVisitCounts.Add(controlGroupControl.GroupName, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            
                /// <summary>
                /// A punch is refused once the count already reached MaxVisits before it. With
                /// MaxVisits 2, the first two counted visits pass and the third is refused. Every
                /// limited group on the control is checked and may add its own note. The note is
                /// the configured text if any, else "Already visited" for a limit of one, else
                /// "Already had N visits".
                /// </summary>
                public override bool IsInvalid(SplitWorking split) {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.ControlGroupControl != null) {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl) {
                            if (controlGroupControl.ControlGroupLimitVisits != null) {
                                // The indexer relies on InitaliseStorage having added a key for
                                // every limited group name on this course variant.
                                if (groupVisitCounts[controlGroupControl.GroupName] >= controlGroupControl.ControlGroupLimitVisits.MaxVisits) {
                                    invalid = true;
                                    if (!string.IsNullOrEmpty(controlGroupControl.ControlGroupLimitVisits.TooManyVisitsNote)) {
                                        split.AddNote(controlGroupControl.ControlGroupLimitVisits.TooManyVisitsNote);
                                    } else if (controlGroupControl.ControlGroupLimitVisits.MaxVisits == 1) {
                                        split.AddNote("Already visited");
                                    } else {
                                        split.AddNote("Already had " + controlGroupControl.ControlGroupLimitVisits.MaxVisits.ToString() + " visits");
                                    }
                                }
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Updates the counts after validity has been decided, using split.Invalid for each
                /// limited group on the control.
                /// </summary>
                public override void ProcessPunch(SplitWorking split) {
                    if (split.CourseControl.ComplexScoringConfig.ControlGroupControl != null) {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl) {
                            if (controlGroupControl.ControlGroupLimitVisits != null) {
                                // A valid punch always counts. An invalid one counts only when
                                // CountInvalidVisits is set, so refused visits can also be made to
                                // use up the allowance.
                                if (!(split.Invalid && !controlGroupControl.ControlGroupLimitVisits.CountInvalidVisits)) {
                                    groupVisitCounts[controlGroupControl.GroupName] = groupVisitCounts[controlGroupControl.GroupName] + 1;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Refuses a punch at a control sharing a group with the previous punch. The history is
            /// kept for the whole entry and per card, each over all punches and over valid punches
            /// only.
            /// </summary>
            private class ControlGroupNoImmediateRevisitResultProcessor : ResultProcessorBase {

                /// <summary>
                /// Group names of the last punch by any card of the entry, whether that punch was
                /// valid or not.
                /// </summary>
                private string[] groupsLastVisitedPerEntryAny;
                /// <summary>
                /// For each card, the group names of that card's last punch, valid or not; keyed by
                /// the result's PunchCompetitors.
                /// </summary>
                private Dictionary<PunchCompetitor, string[]> groupsLastVisitedPerCompAny;
                /// <summary>
                /// Like the entry list above, but changed only by valid punches; used when
                /// InvalidVisitsDontReset is set.
                /// </summary>
                private string[] groupsLastVisitedPerEntryValid;
                /// <summary>
                /// The per card form of the valid-only history.
                /// </summary>
                private Dictionary<PunchCompetitor, string[]> groupsLastVisitedPerCompValid;

                public ControlGroupNoImmediateRevisitResultProcessor(SplitWorking.ResultWorking result) : base(result) {
                }

                /// <summary>
                /// Every history starts empty, so the first punch can never be blocked. The per
                /// card dictionaries get a key for each of Result.PunchCompetitors, which the later
                /// lookups by split.PunchCompetitors depend on.
                /// </summary>
                public override void InitaliseStorage() {
                    groupsLastVisitedPerEntryAny = new string[] { };
                    groupsLastVisitedPerCompAny = new Dictionary<PunchCompetitor, string[]>();
                    foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors) {
                        groupsLastVisitedPerCompAny.Add(punchCompetitor, new string[] { });
                    }

                    groupsLastVisitedPerEntryValid = new string[] { };
                    groupsLastVisitedPerCompValid = new Dictionary<PunchCompetitor, string[]>();
                    foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors) {
                        groupsLastVisitedPerCompValid.Add(punchCompetitor, new string[] { });
                    }

                }
            
                /// <summary>
                /// True when any group on any control of the course variant has a
                /// ControlGroupNoImmediateRevisit setting.
                /// </summary>
                public override bool ProcessorApplies { 
                    get {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls) {
                            if (courseControl.ComplexScoringConfig.ControlGroupControl != null) {
                                foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in courseControl.ComplexScoringConfig.ControlGroupControl) {
                                    if (controlGroupControl.ControlGroupNoImmediateRevisit != null) {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// InvalidVisitsDontReset chooses the valid-only history, so an invalid punch in
                /// between does not lift the block. Example: a valid punch at group X, an invalid
                /// punch at Y, then X again. With the valid-only history the last group is still X
                /// and the punch is refused; with the any history it is Y and the punch passes.
                /// </summary>
                public override bool IsInvalid(SplitWorking split) {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.ControlGroupControl != null) {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl) {
                            if (controlGroupControl.ControlGroupNoImmediateRevisit != null) {
                                bool hit = false;
                                if (controlGroupControl.ControlGroupNoImmediateRevisit.PerTeam) {
                                    string[] tempGroupsLastVisitedPerEntry; if (controlGroupControl.ControlGroupNoImmediateRevisit.InvalidVisitsDontReset) {
                                        tempGroupsLastVisitedPerEntry = groupsLastVisitedPerEntryValid;
                                    } else {
                                        tempGroupsLastVisitedPerEntry = groupsLastVisitedPerEntryAny;
                                    }
                                    foreach(string groupLastVisited in tempGroupsLastVisitedPerEntry) {
                                        if (groupLastVisited == controlGroupControl.GroupName) {
                                            // check for last group visited per team
                                            hit = true;  
                                        }
                                    }
                                } 
                                // PerTeam and PerCard can both be set and either can hit. With
                                // cards A and B, if A punches group X and then B punches X,
                                // PerTeam hits because the entry's last group is X. PerCard hits
                                // only if B's own last punch was in X.
                                if (controlGroupControl.ControlGroupNoImmediateRevisit.PerCard) {
                                    foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors) {
                                        string[] tempGroupsLastVisitedPerComp; if (controlGroupControl.ControlGroupNoImmediateRevisit.InvalidVisitsDontReset) {
                                            tempGroupsLastVisitedPerComp = groupsLastVisitedPerCompValid[punchCompetitor];
                                        } else {
                                            tempGroupsLastVisitedPerComp = groupsLastVisitedPerCompAny[punchCompetitor];
                                        }
                                        foreach(string groupLastVisited in tempGroupsLastVisitedPerComp) {
                                            if (groupLastVisited == controlGroupControl.GroupName) {
                                                // check for last group visited per punch competitor
                                                hit = true;
                                            }
                                        }
                                    }
                                }
                                // A note is added for each group that hits, so a control in two
                                // blocked groups gets two notes.
                                if (hit) {
                                    invalid = true;
                                    split.AddNote("Last visit " + controlGroupControl.GroupName);
                                }
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Every group name on this control becomes the new last-visited set, not only
                /// groups with the revisit rule. A control with no groups gives an empty set, which
                /// ends any block.
                /// </summary>
                public override void ProcessPunch(SplitWorking split) {
                    List<string> groups = new List<string>();
                    if (split.CourseControl.ComplexScoringConfig.ControlGroupControl != null) {
                        foreach (ComplexScoringConfig.ControlGroupControl controlGroupControl in split.CourseControl.ComplexScoringConfig.ControlGroupControl) {
                            groups.Add(controlGroupControl.GroupName);
                        }
                    }
                    // The any histories change on every punch, valid or not. Only the cards on
                    // this split get a new per card value; other cards keep their earlier groups.
                    // Arrays here are replaced and never written into, so sharing one array among
                    // the histories does not carry a change from one to another.
                    groupsLastVisitedPerEntryAny = groups.ToArray();
                    foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors) {
                        groupsLastVisitedPerCompAny[punchCompetitor] = groupsLastVisitedPerEntryAny;
                    }

                    // The valid-only histories move only on valid punches.
                    if (!split.Invalid) {
                        groupsLastVisitedPerEntryValid = groupsLastVisitedPerEntryAny;
                        foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors) {
                            groupsLastVisitedPerCompValid[punchCompetitor] = groupsLastVisitedPerEntryAny;
                        }
                    }


                    // A valid punch at a control with NoImmediateRevisitResetAll clears every
                    // history for the entry and all its cards, including the groups just recorded.
                    // The next punch is therefore never blocked by this one.
                    if (split.CourseControl.ComplexScoringConfig.NoImmediateRevisitResetAll != null && !split.Invalid) {
                        groupsLastVisitedPerEntryAny = new string[] { };
                        foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors) {
                            groupsLastVisitedPerCompAny[punchCompetitor] = new string[] { };
                        }
                        groupsLastVisitedPerEntryValid = new string[] { };
                        foreach (PunchCompetitor punchCompetitor in Result.PunchCompetitors) {
                            groupsLastVisitedPerCompValid[punchCompetitor] = new string[] { };
                        }
                    }
                    
                }
            }

            /// <summary>
            /// Hands skills controls and skills checks to a single SkillsResultComponent created
            /// for each result.
            /// </summary>
            private class SkillsResultProcessor : ResultProcessorBase {

                /// <summary>
                /// Set in InitaliseStorage; the other members use it without a null check.
                /// </summary>
                private SkillsResultComponent skillsResultComponent = null;

                public SkillsResultProcessor(SplitWorking.ResultWorking result) : base(result) {
                }

                /// <summary>
                /// True if any control carries a SkillsControl or a SkillsCheck.
                /// </summary>
                public override bool ProcessorApplies {
                    get {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls) {
                            if (courseControl.ComplexScoringConfig.SkillsControl != null || courseControl.ComplexScoringConfig.SkillsCheck != null) {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage() {
                    skillsResultComponent = new SkillsResultComponent(Result);
                }

                /// <summary>
                /// The || short-circuits: once the skills control test says invalid,
                /// SkillsCheckIsInvalid is not called for this punch, so anything it would have
                /// noted is not added.
                /// </summary>
                public override bool IsInvalid(SplitWorking split) {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.SkillsControl != null) {
                        invalid = invalid || skillsResultComponent.SkillsControlIsInvalid(split);
                    }
                    if (split.CourseControl.ComplexScoringConfig.SkillsCheck != null) {
                        invalid = invalid || skillsResultComponent.SkillsCheckIsInvalid(split, split.CourseControl.ComplexScoringConfig.SkillsCheck);
                    }
                    return invalid;
                }

                /// <summary>
                /// Order matters: the skills control punch is handled first, then the check, then
                /// any consumption reset. The check runs even for invalid punches, while the punch
                /// itself and the reset need a valid one. The nullable PunchTime is passed on
                /// without substituting zero.
                /// </summary>
                public override void ProcessPunch(SplitWorking split) {
                    if (!split.Invalid) {
                        // skills control
                        skillsResultComponent.ProcessPunch(split, split.PunchTime());
                    }
                    // skills check
                    if (split.CourseControl.ComplexScoringConfig.SkillsCheck != null) {
                        skillsResultComponent.ProcessSkillsCheck(split, split.CourseControl.ComplexScoringConfig.SkillsCheck);
                    }
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.SkillsLevelConsumptionReset != null) {
                        skillsResultComponent.ProcessSkillsLevelConsumptionReset(split.CourseControl.ComplexScoringConfig.SkillsLevelConsumptionReset);
                    } 
                }
            }
            
            private partial class TimeLimitResultProcessor : ResultProcessorBase {

                TimeLimitBonusOrPenaltyResultComponent timeLimitPenaltyComponent = null;
                /// <summary>
                /// Works out the bonus or penalty for a finish control's NotStartOrFinishPenalty
                /// when its limit was never started.
                /// </summary>
                BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent = null;
                TimeBandControlResultCompenent timeBandControlResultCompenent = null;

                /// <summary>
                /// Start time per time limit number. A key means the limit has been started; a
                /// restart removes it and adds a new one.
                /// </summary>
                Dictionary<int, TimeSpan> startTimes = null;
                /// <summary>
                /// Per time limit number, then per points set number, the bonus points gained at
                /// during controls since the limit started.
                /// </summary>
                Dictionary<int, Dictionary<int, decimal>> bonusAccruedDuringTimeLimit = null;
                /// <summary>
                /// The penalty counterpart of bonusAccruedDuringTimeLimit, filled the same way.
                /// </summary>
                Dictionary<int, Dictionary<int, decimal>> penaltyAccruedDuringTimeLimit = null;
                /// <summary>
                /// Elapsed time per time limit number. A key means the limit has finished; a start
                /// time without one means the limit is running.
                /// </summary>
                Dictionary<int, TimeSpan> timesTaken = null;
                Dictionary<int, GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitFinishControlRanking> rankingsPending = null;
                Dictionary<int, RankingTimeResultComponent> rankingTimeResultComponents = null;
                Dictionary<int, List<ResultDetailBase>> timeLimitBonusOrPenalties = null;
                /// <summary>
                /// The controls punched while each limit was running, each listed once.
                /// </summary>
                Dictionary<int, List<CourseControl>> timeLimitDuringControls = null;
                /// <summary>
                /// Adjustment settings of every valid adjustment control punched, in order; a
                /// control punched twice appears twice.
                /// </summary>
                List<GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitAdjustmentControl> timeLimitAdjustmentsVisited = null;
                /// <summary>
                /// Per time limit number, what SlowestResultComponent.AddToSlowestCoordinator
                /// returned for finishes whose penalty uses the slowest time.
                /// </summary>
                Dictionary<int, SlowestResultComponent> slowestResultComponent = null;
                RankingTimeResultComponent totalRankingTimeResultComponent = null;

                private static SplitWorking.AdjustmentDelegate adjustmentDelegateSubtractAccumulatedBonuses;
                private static SplitWorking.AdjustmentDelegate adjustmentDelegateSubtractAccumulatedPenalties;

                public TimeLimitResultProcessor(SplitWorking.ResultWorking result) : base(result) {
                }

                /// <summary>
                /// Only start or finish controls make this processor apply; a course with during
                /// controls but neither of those does not.
                /// </summary>
                public override bool ProcessorApplies { 
                    get {
                        foreach (CourseControl courseControl in Result.CourseVariant.Controls) {
                            if (courseControl.ComplexScoringConfig.TimeLimitStartControl != null) {
                                return true;
                            } else if (courseControl.ComplexScoringConfig.TimeLimitFinishControl != null) {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Rebuilds all state, then starts two kinds of limit straight away. Limits whose
                /// finish control starts automatically begin at TimeSpan.Zero. Limits tied to a
                /// manual value begin at that value. A manual value that is missing, or not of the
                /// seconds type, gives null from the as cast and leaves the limit waiting for a
                /// start control.
                /// </summary>
                public override void InitaliseStorage() {
                    timeLimitPenaltyComponent = new TimeLimitBonusOrPenaltyResultComponent();
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    timeBandControlResultCompenent = new TimeBandControlResultCompenent();
                    startTimes = new Dictionary<int, TimeSpan>();
                    bonusAccruedDuringTimeLimit = new Dictionary<int, Dictionary<int, decimal>>();
                    penaltyAccruedDuringTimeLimit = new Dictionary<int, Dictionary<int,decimal>>();
                    timesTaken = new Dictionary<int, TimeSpan>();
                    rankingsPending = new Dictionary<int, GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitFinishControlRanking>();
                    rankingTimeResultComponents = new Dictionary<int, RankingTimeResultComponent>();
                    timeLimitBonusOrPenalties = new Dictionary<int, List<ResultDetailBase>>();
                    timeLimitDuringControls = new Dictionary<int, List<CourseControl>>();
                    timeLimitAdjustmentsVisited = new List<GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitAdjustmentControl>();
                    slowestResultComponent = new Dictionary<int, SlowestResultComponent>();
                    totalRankingTimeResultComponent = null;

                    foreach (CourseControl courseControl in Result.CourseVariant.Controls) {
                        if (courseControl.ComplexScoringConfig.TimeLimitFinishControl != null) {
                            foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitFinishControl timeLimitFinishControl in courseControl.ComplexScoringConfig.TimeLimitFinishControl) {
                                if (timeLimitFinishControl.StartAutomatically) {
                                    StartTimeLimit(timeLimitFinishControl.TimeLimitNumber, TimeSpan.Zero);
                                } else if (!string.IsNullOrEmpty(timeLimitFinishControl.StartManualValueName)) {
                                    ManualValue.ManualValueSeconds manualValue = Result.Entry.GetManualValue(timeLimitFinishControl.StartManualValueName) as ManualValue.ManualValueSeconds;
                                    if (manualValue != null) {
                                        StartTimeLimit(timeLimitFinishControl.TimeLimitNumber, manualValue.ValueAsTimeSpan);
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// A during control is valid only while at least one listed limit is running,
                /// meaning started and not finished. allNotStarted is set true at the first running
                /// limit, which ends the search. Example: limits 1 and 2 listed, 1 finished and 2
                /// never started, so the punch is invalid and noted with "Not started" or the
                /// configured InvalidMessage.
                /// </summary>
                public override bool IsInvalid(SplitWorking split) {
                    bool invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.TimeLimitDuringControl != null) {
                        bool allNotStarted = false;
                        foreach (ComplexScoringConfig.TimeLimitDuringControlTimeLimit timeLimit in split.CourseControl.ComplexScoringConfig.TimeLimitDuringControl.TimeLimit) {
                            if (startTimes.ContainsKey(timeLimit.TimeLimitNumber) && !timesTaken.ContainsKey(timeLimit.TimeLimitNumber)) {
                                allNotStarted = true;
                                break;
                            }
                        }
                        if (!allNotStarted) {
                            invalid = true;
                            if (string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.TimeLimitDuringControl.InvalidMessage)) {
                                split.AddNote("Not started");
                            } else {
                                split.AddNote(split.CourseControl.ComplexScoringConfig.TimeLimitDuringControl.InvalidMessage);
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Only valid punches affect time limits. Start controls are handled before finish
                /// controls, so one punch can finish a running limit and start another.
                /// startControlledLimits stops the finish step from closing a limit that this same
                /// punch has just started, which would otherwise record a zero time.
                /// </summary>
                public override void ProcessPunch(SplitWorking split) {
                    if (!split.Invalid) {
                        List<int> startControlledLimits = new List<int>();

                        bool proceed;

                        if (split.CourseControl.ComplexScoringConfig.TimeLimitStartControl != null) {
                            foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitStartControl timeLimitStartControl in split.CourseControl.ComplexScoringConfig.TimeLimitStartControl) {
                                proceed = true;

                                // check if already started
                                if (startTimes.ContainsKey(timeLimitStartControl.TimeLimitNumber)) {
                                    // A start on a limit already started is refused unless that
                                    // limit has finished and the start is Repeatable. In that case
                                    // StartTimeLimit restarts it from nothing.
                                    proceed = false;
                                    if (timesTaken.ContainsKey(timeLimitStartControl.TimeLimitNumber)) {
                                        // already finished
                                        if (timeLimitStartControl.Repeatable) {
                                            proceed = true;
                                        } else {
                                            split.AddNote("Already finished");
                                        }
                                    } else {
                                        // already started
                                        bool finishesBelow = false;
                                        // If this same control also finishes the running limit,
                                        // "Already started" is not noted, because the finish step
                                        // below ends that limit on this punch.
                                        if (split.CourseControl.ComplexScoringConfig.TimeLimitFinishControl != null) {
                                            foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitFinishControl timeLimitFinishControl in split.CourseControl.ComplexScoringConfig.TimeLimitFinishControl) {
                                                if (timeLimitFinishControl.TimeLimitNumber == timeLimitStartControl.TimeLimitNumber) {
                                                    finishesBelow = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!finishesBelow) {
                                            split.AddNote("Already started");
                                        }
                                    }
                                }

                                if (proceed) {
                                    // A punch with no time starts the limit at zero.
                                    TimeSpan time = split.PunchTime() ?? TimeSpan.Zero;

                                    StartTimeLimit(timeLimitStartControl.TimeLimitNumber, time);
                                    startControlledLimits.Add(timeLimitStartControl.TimeLimitNumber);
                                }

                                

                            }
                        }


                        if (split.CourseControl.ComplexScoringConfig.TimeLimitFinishControl != null) {
                            foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitFinishControl timeLimitFinishControl in split.CourseControl.ComplexScoringConfig.TimeLimitFinishControl) {
                                // need to ensure this does not finish start controlled limit which are inserted above
                                if (!startControlledLimits.Contains(timeLimitFinishControl.TimeLimitNumber)) {
                                    // Three cases: a limit not started gets a note and optionally
                                    // the configured penalty, an already finished one gets a note,
                                    // and a running one finishes.
                                    if (!startTimes.ContainsKey(timeLimitFinishControl.TimeLimitNumber)) {
                                        // haven't started
                                        split.AddNote("Not started");
                                        // AppliesTo is tested as a set of flags, and the penalty
                                        // is added only when the FinishedNotStarted bit is
                                        // present. The component's result is filed under this
                                        // limit number through AddBonusOrPenalty.
                                        if (timeLimitFinishControl.NotStartOrFinishPenalty != null && (timeLimitFinishControl.NotStartOrFinishPenalty.AppliesTo & GaldaVio.SiTimingBase.ComplexScoringConfig.TimeLimitFinishControlNotStartOrFinishPenaltyAppliesTo.FinishedNotStarted) > 0) {
                                            AddBonusOrPenalty(timeLimitFinishControl.TimeLimitNumber,
                                                bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split,
                                                    split.CourseControl,
                                                    timeLimitFinishControl.NotStartOrFinishPenalty.BonusPenaltyTimeOrPoints,
                                                    null
                                                )
                                            );
                                        }
                                    } else if (timesTaken.ContainsKey(timeLimitFinishControl.TimeLimitNumber)) {
                                        // already finished
                                        split.AddNote("Already finished");
                                    } else {
                                        // A missing punch time is replaced by InfiniteTime and
                                        // noted as "Null time", so the limit still finishes
                                        // instead of staying open. Otherwise the elapsed time is
                                        // punch time minus start: started at 00:10:00 and punched
                                        // at 00:35:00 gives 25 minutes.
                                        TimeSpan? punchTime = split.PunchTime();
                                        if (punchTime == null) {
                                            punchTime = InfiniteTime;
                                            split.AddNote("Null time");
                                        }
                                        FinishTimeLimit(split, timeLimitFinishControl, punchTime.Value - startTimes[timeLimitFinishControl.TimeLimitNumber]);
                                        // Reads timesTaken for this limit, so it relies on
                                        // FinishTimeLimit having stored the elapsed time there;
                                        // otherwise the indexer throws.
                                        if (timeLimitFinishControl.NotStartOrFinishPenalty != null && timeLimitFinishControl.NotStartOrFinishPenalty.UseSlowest != null) {
                                            // add to slowest results
                                            slowestResultComponent[timeLimitFinishControl.TimeLimitNumber] = SlowestResultComponent.AddToSlowestCoordinator(Result, timeLimitFinishControl.TimeLimitNumber, timesTaken[timeLimitFinishControl.TimeLimitNumber]);
                                        }
                                    }
                                }
                            }
                        }

                        // A during control is logged against every listed limit that is running
                        // now; a finished or unstarted limit gets nothing.
                        if (split.CourseControl.ComplexScoringConfig.TimeLimitDuringControl != null) {
                            foreach (ComplexScoringConfig.TimeLimitDuringControlTimeLimit timelimit in split.CourseControl.ComplexScoringConfig.TimeLimitDuringControl.TimeLimit) {
                                if (startTimes.ContainsKey(timelimit.TimeLimitNumber) && !timesTaken.ContainsKey(timelimit.TimeLimitNumber)) {
                                    // StartTimeLimit creates a list for every started limit, so
                                    // the indexer finds one here. Contains keeps repeats out.
                                    if (!timeLimitDuringControls[timelimit.TimeLimitNumber].Contains(split.CourseControl)) {
                                        timeLimitDuringControls[timelimit.TimeLimitNumber].Add(split.CourseControl);
                                    }
                                }
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.TimeLimitAdjustmentControl != null) {
                            // don't bother checking if only applies to certain  time limit because if not started, time limit finish would have already invalidated
                            timeLimitAdjustmentsVisited.Add(split.CourseControl.ComplexScoringConfig.TimeLimitAdjustmentControl);
                        }

                        

                    }
                }

                /// <summary>
                /// Runs once a split is final. For a during control, it adds that split's bonus and
                /// penalty for each points set to every listed limit that has accrual storage. Null
                /// bonus or penalty counts as zero. The test is on the key, which lasts from a
                /// limit's start until a restart, not on whether the limit is still running.
                /// </summary>
                public override void AfterSplitAdded(SplitFinal splitFinal, TimeSpan? total) {
                    base.AfterSplitAdded(splitFinal, total);
                    if (splitFinal.CourseControl != null && splitFinal.CourseControl.ComplexScoringConfig.TimeLimitDuringControl != null && Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings != null) {
                        foreach (ComplexScoringConfig.PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings) {
                            foreach (ComplexScoringConfig.TimeLimitDuringControlTimeLimit limit in splitFinal.CourseControl.ComplexScoringConfig.TimeLimitDuringControl.TimeLimit) {
                                if (bonusAccruedDuringTimeLimit.ContainsKey(limit.TimeLimitNumber)) {
                                     // The inner key exists because StartTimeLimit seeded every
                                     // points set from the same course PointsSettings with zero.
                                     bonusAccruedDuringTimeLimit[limit.TimeLimitNumber][pointsSettings.PointsSetNumber] += splitFinal.ResultDetail.GetPointsBonus(pointsSettings.PointsSetNumber) ?? 0;
                                }
                                if (penaltyAccruedDuringTimeLimit.ContainsKey(limit.TimeLimitNumber)) {
                                     penaltyAccruedDuringTimeLimit[limit.TimeLimitNumber][pointsSettings.PointsSetNumber] += splitFinal.ResultDetail.GetPointsPenalty(pointsSettings.PointsSetNumber) ?? 0;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Restarting a limit drops its earlier start, finish time, pending ranking, accrued
                /// points and during controls, so it begins again from nothing.
                /// </summary>
                private void StartTimeLimit(int timeLimitNumber, TimeSpan startTime) {
                    // Removing timesTaken makes the restarted limit count as running again.
                    if (startTimes.ContainsKey(timeLimitNumber)) {
                        startTimes.Remove(timeLimitNumber);
                        bonusAccruedDuringTimeLimit.Remove(timeLimitNumber);
                        penaltyAccruedDuringTimeLimit.Remove(timeLimitNumber);
                        timeLimitDuringControls.Remove(timeLimitNumber);
                        timesTaken.Remove(timeLimitNumber);
                        rankingsPending.Remove(timeLimitNumber);
                    }
                    // Seeding each points set with zero lets AfterSplitAdded use += without
                    // checking the inner key. Without PointsSettings the inner dictionaries stay
                    // empty, and AfterSplitAdded skips its loop.
                    startTimes.Add(timeLimitNumber, startTime);
                    bonusAccruedDuringTimeLimit.Add(timeLimitNumber, new Dictionary<int,decimal>());
                    penaltyAccruedDuringTimeLimit.Add(timeLimitNumber, new Dictionary<int,decimal>());
                    timeLimitDuringControls.Add(timeLimitNumber, new List<CourseControl>());
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings != null) {
                        foreach (ComplexScoringConfig.PointsSettings pointsSettings in Result.CourseVariant.Course.ComplexScoringConfig.PointsSettings) {
                            bonusAccruedDuringTimeLimit[timeLimitNumber].Add(pointsSettings.PointsSetNumber, 0);
                            penaltyAccruedDuringTimeLimit[timeLimitNumber].Add(pointsSettings.PointsSetNumber, 0);
                        }
                    }
                }
            }
        }
    }
}
