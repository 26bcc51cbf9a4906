/*
 * Scores complex course rules that span several punches: coordinated item pickup and delivery,
 * deals made between grouped controls, speed controls that need a reset between them, and lap
 * counting. Each processor is a ResultProcessorBase whose state is built in InitaliseStorage and
 * then fed one SplitWorking at a time through ProcessPunch. State such as carried items, visited
 * controls and stored deal punches therefore builds up across a result's punches in the order they
 * are processed. Invalid splits are skipped. Outcomes are written back onto the split as notes,
 * points or snap results, and the deal processor also lists the deal values it awarded in its
 * export columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {

        private static partial class ResultProcessorContainerComplex
        {

            private partial class CoordinatedItemDeliveryProcessor : ResultProcessorBase
            {
                /// <summary>
                /// One completed delivery of a single item, holding the earliest and latest punch
                /// times among the competitors who brought that item to a delivery control.
                /// </summary>
                private class Delivery
                {
                    private string item;
                    private TimeSpan minTime;
                    private TimeSpan maxTime;

                    public Delivery(string item, TimeSpan minTime, TimeSpan maxTime)
                    {
                        this.item = item;
                        this.minTime = minTime;
                        this.maxTime = maxTime;
                    }

                    public string Item
                    {
                        get
                        {
                            return this.item;
                        }
                    }

                    public TimeSpan MinTime
                    {
                        get
                        {
                            return this.minTime;
                        }
                    }

                    public TimeSpan MaxTime
                    {
                        get
                        {
                            return this.maxTime;
                        }
                    }

                }

                /// <summary>
                /// Handles a collect control by recording which item each punching competitor now
                /// carries, and a delivery control by turning those carried items into Delivery
                /// records. After each new delivery it checks every configured item group to see
                /// whether the latest deliveries complete that group, and if so passes the time
                /// spread of the group to the snap component.
                /// </summary>
                public override void ProcessPunch(CalculatedResult.SplitWorking split)
                {
                    TimeSpan? punchTime;
                    // Invalid splits neither pick up nor deliver, so a competitor's carried item
                    // stays as it was.
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.CoordinatedItemCollectControl != null)
                        {
                            // The item name is added to itemsPreviouslyPickedUp each time the
                            // collect control is punched, so repeat pickups add it again.
                            itemsPreviouslyPickedUp.Add(split.CourseControl.ComplexScoringConfig.CoordinatedItemCollectControl.ItemName);
                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                // Each punching competitor now carries this item, replacing any
                                // item they were carrying before.
                                carryingItems[punchCompetitor] = split.CourseControl.ComplexScoringConfig.CoordinatedItemCollectControl.ItemName;
                            }
                        }
                        // A control can be both a collect and a delivery control; the collect
                        // branch runs first, so items picked up here are delivered by the same
                        // punch.
                        if (split.CourseControl.ComplexScoringConfig.CoordinatedItemDeliveryControl != null)
                        {
                            // Per-item earliest and latest punch times across all competitors
                            // delivering that item on this split, so one item brought by several
                            // team members becomes one Delivery.
                            Dictionary<string, TimeSpan> earliestItemTimes = new Dictionary<string, TimeSpan>();
                            Dictionary<string, TimeSpan> latestItemTimes = new Dictionary<string, TimeSpan>();
                            foreach (PunchCompetitor punchCompetitor in split.PunchCompetitors)
                            {
                                // Competitors carrying nothing, including those whose item was
                                // cleared by an earlier delivery, take no part in this delivery.
                                if (!String.IsNullOrEmpty(carryingItems[punchCompetitor]))
                                {
                                    if (!earliestItemTimes.ContainsKey(carryingItems[punchCompetitor]))
                                    {
                                        // MaxValue and MinValue are sentinels that the first real
                                        // punch time replaces in the min and max steps below.
                                        earliestItemTimes.Add(carryingItems[punchCompetitor], TimeSpan.MaxValue);
                                        latestItemTimes.Add(carryingItems[punchCompetitor], TimeSpan.MinValue);
                                    }
                                    // A competitor with no punch time still hands over the item
                                    // but adds no time, so an item delivered only by such
                                    // competitors keeps its sentinels.
                                    punchTime = split.PunchTime(null, punchCompetitor);
                                    if (punchTime != null)
                                    {
                                        earliestItemTimes[carryingItems[punchCompetitor]] = TimeFunctions.MinTime(new TimeSpan[] { earliestItemTimes[carryingItems[punchCompetitor]], punchTime.Value });
                                        latestItemTimes[carryingItems[punchCompetitor]] = TimeFunctions.MaxTime(new TimeSpan[] { latestItemTimes[carryingItems[punchCompetitor]], punchTime.Value });
                                    }
                                    // Clearing the carried item means a second delivery punch
                                    // without a new pickup delivers nothing.
                                    carryingItems[punchCompetitor] = null;
                                }
                            }
                            // If no punching competitor carried anything, the split gets a note
                            // and no deliveries or snaps are recorded.
                            if (earliestItemTimes.Count == 0)
                            {
                                split.AddNote("Nothing to deliver");
                                return;
                            }
                            // Dictionary key order sets the order in which items delivered on the
                            // same split are appended to deliveries, which the group check below
                            // relies on.
                            foreach (string item in earliestItemTimes.Keys)
                            {
                                deliveries.Add(new Delivery(item, earliestItemTimes[item], latestItemTimes[item]));
                                // Each group is tested after each appended delivery, so a group
                                // can be completed by deliveries spread over several splits as
                                // long as they are the most recent ones.
                                foreach (GaldaVio.SiTimingBase.ComplexScoringConfig.CoordinatedItemDeliverySettingsGroup itemGroup in this.Result.CourseVariant.Course.ComplexScoringConfig.CoordinatedItemDeliverySettings.Group)
                                {
                                    // A group of N items can only be complete once at least N
                                    // deliveries exist, which also keeps the backward loop index
                                    // from going below zero.
                                    if (deliveries.Count >= itemGroup.Item.Length)
                                    {
                                        // see if last deliveries contain group items
                                        List<string> requiredItems = new List<string>(itemGroup.Item);
                                        TimeSpan minTime = TimeSpan.MaxValue;
                                        TimeSpan maxTime = TimeSpan.MinValue;
                                        // Walks exactly the N newest deliveries from newest to
                                        // oldest; for example with items A and B and deliveries X,
                                        // A, B it checks B then A and never looks at X.
                                        for (int i = deliveries.Count - 1; i >= deliveries.Count - itemGroup.Item.Length; i--)
                                        {
                                            // Stops at the first delivery that is not still
                                            // required, so another item inside the last N, or the
                                            // same item twice when the group lists it once, leaves
                                            // requiredItems non-empty and the group incomplete.
                                            if (!requiredItems.Contains(deliveries[i].Item))
                                                break;
                                            // Removes only one occurrence, so a group that lists
                                            // an item twice needs two deliveries of it.
                                            requiredItems.Remove(deliveries[i].Item);
                                            minTime = TimeFunctions.MinTime(new TimeSpan[] { minTime, deliveries[i].MinTime });
                                            maxTime = TimeFunctions.MaxTime(new TimeSpan[] { maxTime, deliveries[i].MaxTime });
                                        }
                                        // Only an exact match of the last N deliveries to the
                                        // group's item list produces a snap.
                                        if (requiredItems.Count == 0)
                                        {
                                            // Snap time is the latest delivery time minus the
                                            // earliest across the group: A delivered between 10:00
                                            // and 10:02 and B between 10:01 and 10:05 give 10:05
                                            // minus 10:00, five minutes. If every time is missing
                                            // the sentinels leave max below min, giving MinValue.
                                            TimeSpan snapTime = maxTime < minTime ? TimeSpan.MinValue : maxTime - minTime;
                                            // A MinValue snap time from deliveries without punch
                                            // times fails this test, so no snap is recorded for
                                            // them.
                                            if (snapTime >= TimeSpan.Zero)
                                            {
                                                // The snap is keyed by the group's item names joined
                                                // with underscores, for example A_B, and uses the
                                                // group's snap band.
                                                this.snapResultComponent.Snap(split, String.Join("_", itemGroup.Item), itemGroup.SnapGroupBand, snapTime, null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }

            /// <summary>
            /// Scores deals: each punch at a deal control is stored under its control's group, and
            /// a deal forms either from several unused punches in the same group or from one unused
            /// punch in each group, depending on the course's deal settings. A deal whose punches
            /// are close enough together in time to fall in a deal band earns a percentage of the
            /// punches' summed value as points.
            /// </summary>
            private class DealResultProcessor : ResultProcessorBase
            {
                private VisitedBeforeComponent visitedBeforeComponent;
                /// <summary>
                /// Every deal punch kept so far, keyed by deal group name; punches stay here after
                /// being used and are only marked as used.
                /// </summary>
                private Dictionary<string, List<DealPunch>> punchesPerGroup;
                /// <summary>
                /// Points awarded for each deal in the order they were made, read back by
                /// ExportColumns.
                /// </summary>
                private List<decimal> listDealValues;

                public DealResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {

                }

                /// <summary>
                /// The processor is active only when the course has deal settings, which the other
                /// members then read without null checks.
                /// </summary>
                public override Boolean ProcessorApplies
                {
                    get
                    {
                        return this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings != null;
                    }
                }

                /// <summary>
                /// Creates one empty punch list per distinct deal group name on the course variant,
                /// so a group exists before any of its controls is punched. The group count is what
                /// a different-group deal must match.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.visitedBeforeComponent = new VisitedBeforeComponent();
                    this.punchesPerGroup = new Dictionary<string, List<DealPunch>>();
                    this.listDealValues = new List<decimal>();
                    // Controls without a deal control are ignored, and repeated group names share
                    // one list.
                    foreach (CourseControl CourseControl in this.Result.CourseVariant.Controls)
                        if (CourseControl.ComplexScoringConfig.DealControl != null)
                            if (!punchesPerGroup.ContainsKey(CourseControl.ComplexScoringConfig.DealControl.GroupName))
                                punchesPerGroup.Add(CourseControl.ComplexScoringConfig.DealControl.GroupName, new List<DealPunch>());
                }

                /// <summary>
                /// Stores the split's punch as a DealPunch under its group, then builds the largest
                /// deal allowed by the settings with that punch as its first member. If the deal is
                /// complete, it checks the summed value against the minimum and the time spread
                /// against the deal bands, and on success awards points and marks every punch in
                /// the deal as used.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    TimeSpan? minPunchTime;
                    TimeSpan? maxPunchTime;
                    Boolean processDeal;

                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.DealControl != null)
                        {
                            // Deal punches need a min and max time from the split; a split with no
                            // times gets a note and is neither stored nor counted as a visit.
                            if (!split.AnyNonNullPunchTimes)
                            {
                                split.AddNote("Cannot do deal with null time!");
                                return;
                            }
                            // When revisits are not allowed, a second punch at the same deal
                            // control is noted and not stored, so it can never join a deal.
                            if (!this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.AllowRevisitDealControls)
                                if (this.visitedBeforeComponent.VisitedBefore(split.CourseControl))
                                {
                                    split.AddNote("Visited before");
                                    return;
                                }
                            // The visit is recorded even when revisits are allowed, which keeps
                            // the visit history complete if that setting is read later.
                            this.visitedBeforeComponent.AddControlVisit(split.CourseControl);
                            // The DealPunch takes the earliest and latest punch times across the
                            // split's competitors and the control's deal value; the Value calls
                            // are covered by the non-null check above.
                            punchesPerGroup[split.CourseControl.ComplexScoringConfig.DealControl.GroupName].Add(new DealPunch(split.PunchCompetitors, split.PunchTime(MinOrMax.Min, null).Value, split.PunchTime(MinOrMax.Max, null).Value, split.CourseControl.ComplexScoringConfig.DealControl.Value));

                            // deal considered for this control, is there a deal? ..
                            List<DealPunch> deal = new List<DealPunch>();
                            // The punch just added is always the first member of any deal built on
                            // this split, so deals only form when a control is punched.
                            deal.Add(punchesPerGroup[split.CourseControl.ComplexScoringConfig.DealControl.GroupName][punchesPerGroup[split.CourseControl.ComplexScoringConfig.DealControl.GroupName].Count - 1]);
                            processDeal = false;

                            // The settings item type picks the deal rule; any other type throws an
                            // ApplicationException.
                            if (this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.Item is ComplexScoringConfig.DealSettingsSameGroup)
                            {
                                #region Same Group Deal

                                ComplexScoringConfig.DealSettingsSameGroup sameGroupDealSettings = this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.Item as ComplexScoringConfig.DealSettingsSameGroup;
                                // A copy of this group's punches, so filtering it does not remove
                                // punches from the stored list.
                                List<DealPunch> dealsInGroup = new List<DealPunch>(punchesPerGroup[split.CourseControl.ComplexScoringConfig.DealControl.GroupName]);
                                // With either setting, only this group's punches after the latest
                                // punch in any other group count, for example when group B was
                                // last punched at 20:00, group A punches at 15:00 and 18:00 are
                                // dropped and only later A punches remain.
                                if (sameGroupDealSettings.OneDealAtATime || sameGroupDealSettings.ProhibitSameGroupDealTwiceInARow)
                                {
                                    // calculate most recent time of punch in another group
                                    TimeSpan mostRecentTime = TimeSpan.Zero;
                                    // mostRecentTime starts at zero, so when no other group has
                                    // been punched nothing is dropped.
                                    foreach (string groupName in punchesPerGroup.Keys)
                                        if (groupName != split.CourseControl.ComplexScoringConfig.DealControl.GroupName)
                                            foreach (DealPunch dP in punchesPerGroup[groupName])
                                                if (dP.MinTime > mostRecentTime)
                                                    mostRecentTime = dP.MinTime;

                                    // remove punches from this group before most recent time
                                    foreach (DealPunch dP in dealsInGroup.ToArray())
                                    {
                                        // Comparison is on each punch's earliest time, and a punch
                                        // exactly at mostRecentTime is kept.
                                        if (dP.MinTime < mostRecentTime)
                                            dealsInGroup.Remove(dP);
                                    }
                                }

                                // construct deal
                                if (!sameGroupDealSettings.ProhibitSameGroupDealTwiceInARow || dealsInGroup.Count <= sameGroupDealSettings.NumberForDeal)   // either repeat deals allowed or no deal in this group since another group was punched
                                {
                                    // Starts one below the newest entry because that entry is the
                                    // punch already placed in deal, then moves back toward older
                                    // punches, so a deal prefers the most recent unused punches.
                                    for (int i = dealsInGroup.Count - 2; i >= 0; i--)
                                    {
                                        if (!dealsInGroup[i].Used)
                                        {
                                            // Unless SamePairDeal is set, a punch that shares any
                                            // competitor with a punch already in the deal is
                                            // skipped, so each competitor contributes at most
                                            // once.
                                            if (this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.SamePairDeal || !dealsInGroup[i].ContainsPunchCompetitors(deal.ToArray()))
                                            {
                                                deal.Add(dealsInGroup[i]);
                                                // Stops as soon as the deal reaches NumberForDeal
                                                // punches; for example with NumberForDeal 3 it takes
                                                // the new punch and the two newest eligible older
                                                // ones.
                                                if (deal.Count == sameGroupDealSettings.NumberForDeal)
                                                    break;   // deal constructed
                                            }
                                        }
                                    }
                                    // A deal with fewer punches than NumberForDeal is not
                                    // processed, and those punches remain unused for later deals.
                                    processDeal = deal.Count == sameGroupDealSettings.NumberForDeal;
                                }

                                #endregion
                            }
                            else if (this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.Item is ComplexScoringConfig.DealSettingsDifferentGroup)
                            {
                                #region Different Group Deal

                                // Takes the newest unused, eligible punch from each other group,
                                // at most one per group. processDeal is set only when the deal has
                                // one punch per group; with three groups that means the new punch
                                // plus one from each of the other two.
                                foreach (string groupName in punchesPerGroup.Keys)
                                    if (groupName != split.CourseControl.ComplexScoringConfig.DealControl.GroupName)   // dont match groups with itself
                                        for (int i = punchesPerGroup[groupName].Count - 1; i >= 0; i--)
                                            if (!punchesPerGroup[groupName][i].Used)
                                                if (this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.SamePairDeal || !punchesPerGroup[groupName][i].ContainsPunchCompetitors(deal.ToArray()))
                                                {
                                                    deal.Add(punchesPerGroup[groupName][i]);
                                                    break;  // found next to partner up with - back out
                                                }

                                // deal constructed
                                processDeal = deal.Count == punchesPerGroup.Count;

                                #endregion
                            }
                            else
                                throw new ApplicationException("Unknown deal settings item.");

                            // No points are given and no punches are marked used unless a full
                            // deal was assembled.
                            if (processDeal)
                            {
                                #region Validate deal and add points

                                // Despite their names, minDealTime ends as the latest MaxTime in
                                // the deal and maxDealTime as the earliest MinTime; the span
                                // between them is the deal's duration.
                                TimeSpan minDealTime = TimeSpan.MinValue;
                                TimeSpan maxDealTime = TimeSpan.MaxValue;
                                // minValue is the sum of all punch values in the deal, for example
                                // 10 plus 20 gives 30.
                                decimal minValue = 0;
                                foreach (DealPunch dP in deal)
                                {
                                    if (dP.MinTime < maxDealTime)
                                        maxDealTime = dP.MinTime;
                                    if (dP.MaxTime > minDealTime)
                                        minDealTime = dP.MaxTime;
                                    minValue = minValue + dP.Value;
                                }
                                TimeSpan dealTimespan;
                                // A deal below the minimum total value only adds a note with the
                                // formatted total, and its punches stay unused and can still join
                                // a later deal.
                                if (minValue < this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.MinValue)   // not enough value for this deal
                                {
                                    split.AddNote("Only " + this.Result.CourseVariant.Course.FormatPoints(minValue, true, this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.PointsSetNumber));
                                    return;
                                }
                                // Example: punches spanning 10:00 to 10:01 and 10:03 to 10:04 give
                                // 10:04 minus 10:00, a four minute deal span.
                                dealTimespan = minDealTime - maxDealTime;

                                // apply deal band
                                foreach (ComplexScoringConfig.DealBand dealBand in this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.DealBand)
                                {
                                    // The first band whose inclusive From to To range holds the
                                    // span is used; if none matches, no note or points are added
                                    // and the punches stay unused.
                                    if (dealBand.From <= dealTimespan && dealBand.To >= dealTimespan)
                                    {   // found the deal band
                                        split.AddNote(this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.DealWord);
                                        // Points are the summed value times the band percentage,
                                        // for example 30 at 50 percent gives 15.
                                        decimal dealValue = minValue * dealBand.Percentage / 100;
                                        new ResultDetail(split, null).AddPoints(this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.PointsSetNumber, dealValue);
                                        this.listDealValues.Add(dealValue);
                                        // Used punches are skipped by every later deal search, so
                                        // each punch scores in at most one deal.
                                        foreach (DealPunch dP in deal)
                                            dP.UsedIt();
                                        break;
                                    }
                                }

                                #endregion
                            }
                        }
                    }
                }

                /// <summary>
                /// Deal scoring only adds notes and points, so it never marks a split invalid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Adds MaxNumDealsExport columns after the base columns, one per deal in award
                /// order, headed by the deal word with a 1-based number. With three columns and two
                /// deals the third column is empty, and deals beyond the limit are not exported.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    for (int i = 0; i < this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.MaxNumDealsExport; i++)
                        exportColumns.Add(new ExportColumnString(entry, this.listDealValues.Count > i ? this.listDealValues[i].ToString() : String.Empty, this.Result.CourseVariant.Course.ComplexScoringConfig.DealSettings.DealWord + (i + 1).ToString()));
                    return exportColumns.ToArray();
                }

                /// <summary>
                /// One stored punch at a deal control: who punched, the earliest and latest punch
                /// times, the control's deal value and whether a deal has already consumed it.
                /// </summary>
                private class DealPunch
                {
                    private PunchCompetitor[] compsPunched;
                    private TimeSpan minTime;
                    private TimeSpan maxTime;
                    private decimal value;
                    private bool used;

                    public DealPunch(PunchCompetitor[] compsPunched, TimeSpan minTime, TimeSpan maxTime, decimal value)
                    {
                        this.compsPunched = compsPunched;
                        this.minTime = minTime;
                        this.maxTime = maxTime;
                        this.value = value;
                    }

                    public TimeSpan MinTime
                    {
                        get
                        {
                            return this.minTime;
                        }
                    }

                    public TimeSpan MaxTime
                    {
                        get
                        {
                            return this.maxTime;
                        }
                    }

                    public decimal Value
                    {
                        get
                        {
                            return this.value;
                        }
                    }

                    /// <summary>
                    /// Returns true if any competitor on this punch is the same object, compared
                    /// with ==, as any competitor on any of the other punches; this is what stops
                    /// one competitor appearing twice in a deal.
                    /// </summary>
                    public bool ContainsPunchCompetitors(DealPunch[] otherPunches)
                    {
                        foreach (PunchCompetitor myPunch in this.compsPunched)
                            foreach (DealPunch dPother in otherPunches)
                                foreach (PunchCompetitor pcOther in dPother.compsPunched)
                                    if (myPunch == pcOther)
                                        return true;
                        return false;
                    }

                    public bool Used
                    {
                        get
                        {
                            return this.used;
                        }
                    }

                    /// <summary>
                    /// There is no way to clear the flag, so once a punch is in a scored deal it
                    /// stays out of all later deals.
                    /// </summary>
                    public void UsedIt()
                    {
                        this.used = true;
                    }

                }

            }

            /// <summary>
            /// Scores speed controls: each speed control counts once, and only if a speed reset
            /// control has been punched since the last counted speed control. Counted punches go to
            /// the number-punched bonus or penalty component.
            /// </summary>
            private class SpeedResultProcessor : ResultProcessorBase
            {
                private VisitedBeforeComponent visitedBeforeComponent;
                private NumberPunchedBonusPenaltyResultComponent numberPunchedBonusPenaltyResultComponent;
                /// <summary>
                /// True at the start and after a reset control, false after a speed control has
                /// been counted; this forces the reset, speed, reset, speed pattern.
                /// </summary>
                private bool isReset;

                public SpeedResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {

                }

                /// <summary>
                /// The processor is active when at least one control on the course variant is a
                /// speed control.
                /// </summary>
                public override Boolean ProcessorApplies
                {
                    get
                    {
                        foreach (CourseControl CourseControl in this.Result.CourseVariant.Controls)
                            if (CourseControl.ComplexScoringConfig.SpeedControl != null)
                                return true;
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.visitedBeforeComponent = new VisitedBeforeComponent();
                    this.numberPunchedBonusPenaltyResultComponent = new NumberPunchedBonusPenaltyResultComponent();
                    // Starting reset means the first speed control needs no reset control before
                    // it.
                    this.isReset = true;
                }

                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

                /// <summary>
                /// Checks visit and reset state in that order, so a revisit is reported as already
                /// visited even when a reset is pending and the pending reset is then kept.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if (!split.Invalid)
                    {
                        // The reset check runs before the speed check, so a control that is both a
                        // reset and a speed control resets and then counts on the same punch.
                        if (split.CourseControl.ComplexScoringConfig.SpeedResetControl != null)
                        {
                            this.isReset = true;
                        }
                        // A speed control that is refused by either check below is not recorded as
                        // visited, so it can still count when punched again after a reset.
                        if (split.CourseControl.ComplexScoringConfig.SpeedControl != null)
                        {
                            // is speed control
                            if (this.visitedBeforeComponent.VisitedBefore(split.CourseControl))
                            {
                                split.AddNote("Already visited");
                                return;
                            }
                            // A second speed control punched without a reset in between only gets
                            // a note.
                            if (!this.isReset)
                            {
                                split.AddNote("Not reset");
                                return;
                            }
                            // Bonus or penalty is applied before the state changes, then the reset
                            // flag is cleared and the control marked as visited.
                            this.numberPunchedBonusPenaltyResultComponent.ProcessPunch(split, split.CourseControl.ComplexScoringConfig.SpeedControl.NumberPunchedBonusPenalty);
                            this.isReset = false;
                            this.visitedBeforeComponent.AddControlVisit(split.CourseControl);
                        }
                    }

                }

            }

            private partial class LapResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Result components used for estimate, time control, points control, complete lap
                /// bonus, incomplete lap penalty and min or max laps penalty scoring.
                /// </summary>
                private ElectronicEstimateResultComponent estimateComponent;
                private TimeControlResultComponent timeControlComponent;
                private PointsControlResultComponent pointsControlComponent;
                private BonusPenaltyTimeOrPointsResultComponent completeLapBonusComponent;
                private BonusPenaltyTimeOrPointsResultComponent incompleteLapPenaltyComponent;
                private BonusPenaltyTimeOrPointsResultComponent minMaxLapsPenaltyComponent;

                // "perCard" approach
                private Dictionary<int, Dictionary<PunchCompetitor, TimeSpan?>> compStartTimes;
                /// <summary>
                /// Per card: each competitor's list of course controls on the current lap, keyed by
                /// lap settings number then competitor.
                /// </summary>
                private Dictionary<int, Dictionary<PunchCompetitor, List<CourseControl>>> compToCurrentLapCourseControls;
                /// <summary>
                /// Per card: each competitor's current lap course number, null until a course is
                /// chosen.
                /// </summary>
                private Dictionary<int, Dictionary<PunchCompetitor, int?>> compToCurrentCourse;
                /// <summary>
                /// Per card: lap counts keyed by lap settings number, then lap course number, then
                /// competitor.
                /// </summary>
                private Dictionary<int, Dictionary<int, Dictionary<PunchCompetitor, int>>> compToLapCount;

                // non "perCard" approach
                private Dictionary<int, TimeSpan?> entryStartTimes;
                /// <summary>
                /// For the whole entry: controls punched on the current lap, keyed by lap settings
                /// number.
                /// </summary>
                private Dictionary<int, List<CourseControl>> entryCurrentLapCourseControls;
                /// <summary>
                /// Initialised here and replaced again in InitaliseStorage.
                /// </summary>
                private Dictionary<int, int?> entryCurrentCourse = new Dictionary<int, int?>();
                /// <summary>
                /// For the whole entry: laps completed keyed by lap settings number then lap course
                /// number.
                /// </summary>
                private Dictionary<int, Dictionary<int, int>> entryLapCount;

                // shared between both approaches, lapSettingsNumber first index
                private Dictionary<int, Dictionary<int, RankingTimeResultComponent>> rankingTimeComponent;
                /// <summary>
                /// The following tables are keyed by lap settings number then lap course number,
                /// whichever approach that lap setting uses.
                /// </summary>
                private Dictionary<int, Dictionary<int, Boolean>> estimateBonusAwarded;
                /// <summary>
                /// Starts at MaxValue in InitaliseStorage so that the first lap time measured is
                /// always shorter.
                /// </summary>
                private Dictionary<int, Dictionary<int, TimeSpan>> fastestLap;
                private Dictionary<int, Dictionary<int, int>> numberOfLapsDoneBeforeAllDoneOne;
                private Dictionary<int, Dictionary<int, Boolean>> allCompletedOneLap;
                private Dictionary<int, Dictionary<int, int>> incompleteLaps;
                private Dictionary<int, Dictionary<int, ResultDetailTotal>> minLapsPenalties;

                public LapResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {

                }

                /// <summary>
                /// The processor is active when the course has at least one lap setting; a null or
                /// empty array turns it off.
                /// </summary>
                public override Boolean ProcessorApplies
                {
                    get
                    {
                        return this.Result.CourseVariant.Course.ComplexScoringConfig.LapSettings != null && this.Result.CourseVariant.Course.ComplexScoringConfig.LapSettings.Length > 0;
                    }
                }

                /// <summary>
                /// Builds empty state for every lap setting and lap course, so later lookups by lap
                /// settings number and course number find their entries. Duplicate lap settings
                /// numbers, or duplicate course numbers within one lap setting, make Dictionary.Add
                /// throw an ArgumentException.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.estimateComponent = new ElectronicEstimateResultComponent();
                    this.timeControlComponent = new TimeControlResultComponent();
                    this.pointsControlComponent = new PointsControlResultComponent();
                    this.completeLapBonusComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.incompleteLapPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.minMaxLapsPenaltyComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    // "perCard" approach
                    this.compStartTimes = new Dictionary<int, Dictionary<PunchCompetitor, TimeSpan?>>();
                    this.compToCurrentLapCourseControls = new Dictionary<int, Dictionary<PunchCompetitor, List<CourseControl>>>();
                    this.compToCurrentCourse = new Dictionary<int, Dictionary<PunchCompetitor, int?>>();
                    this.compToLapCount = new Dictionary<int, Dictionary<int, Dictionary<PunchCompetitor, int>>>();

                    // non "perCard" approach
                    this.entryStartTimes = new Dictionary<int, TimeSpan?>();
                    this.entryCurrentLapCourseControls = new Dictionary<int, List<CourseControl>>();
                    this.entryCurrentCourse = new Dictionary<int, int?>();
                    this.entryLapCount = new Dictionary<int, Dictionary<int, int>>();

                    // shared between both approaches, lapSettingsNumber first index
                    this.rankingTimeComponent = new Dictionary<int, Dictionary<int, RankingTimeResultComponent>>();
                    this.estimateBonusAwarded = new Dictionary<int, Dictionary<int, Boolean>>();
                    this.fastestLap = new Dictionary<int, Dictionary<int, TimeSpan>>();
                    this.numberOfLapsDoneBeforeAllDoneOne = new Dictionary<int, Dictionary<int, int>>();
                    this.allCompletedOneLap = new Dictionary<int, Dictionary<int, Boolean>>();
                    this.incompleteLaps = new Dictionary<int, Dictionary<int, int>>();
                    this.minLapsPenalties = new Dictionary<int, Dictionary<int, ResultDetailTotal>>();

                    foreach (ComplexScoringConfig.LapSettings lapSettings in this.Result.CourseVariant.Course.ComplexScoringConfig.LapSettings)
                    {
                        // Per card settings keep separate state for every punch competitor on the
                        // result, while the other settings keep one shared state for the entry.
                        if (lapSettings.PerCard)
                        {
                            this.compStartTimes.Add(lapSettings.LapSettingsNumber, new Dictionary<PunchCompetitor, TimeSpan?>());
                            this.compToCurrentLapCourseControls.Add(lapSettings.LapSettingsNumber, new Dictionary<PunchCompetitor, List<CourseControl>>());
                            this.compToCurrentCourse.Add(lapSettings.LapSettingsNumber, new Dictionary<PunchCompetitor, int?>());
                            this.compToLapCount.Add(lapSettings.LapSettingsNumber, new Dictionary<int, Dictionary<PunchCompetitor, int>>());
                            foreach (PunchCompetitor punchCompetitor in this.Result.PunchCompetitors)
                            {
                                this.compToCurrentLapCourseControls[lapSettings.LapSettingsNumber].Add(punchCompetitor, new List<CourseControl>());
                                this.compStartTimes[lapSettings.LapSettingsNumber].Add(punchCompetitor, null);
                                this.compToCurrentCourse[lapSettings.LapSettingsNumber].Add(punchCompetitor, null);
                                // With no start type the lap timing starts at zero right away;
                                // other start types leave the start time null.
                                if (lapSettings.StartType == ComplexScoringConfig.LapStartType.None)
                                    this.compStartTimes[lapSettings.LapSettingsNumber][punchCompetitor] = TimeSpan.Zero;
                            }
                        }
                        else // not per card
                        {
                            this.entryStartTimes.Add(lapSettings.LapSettingsNumber, null);
                            this.entryCurrentLapCourseControls.Add(lapSettings.LapSettingsNumber, new List<CourseControl>());
                            this.entryCurrentCourse.Add(lapSettings.LapSettingsNumber, null);
                            this.entryLapCount.Add(lapSettings.LapSettingsNumber, new Dictionary<int, int>());
                            // Same rule as per card: no start type means a zero start time,
                            // otherwise null.
                            if (lapSettings.StartType == ComplexScoringConfig.LapStartType.None)
                                this.entryStartTimes[lapSettings.LapSettingsNumber] = TimeSpan.Zero;
                        }
                        // These tables are filled for both approaches, which is why they are keyed
                        // by lap settings number.
                        this.rankingTimeComponent.Add(lapSettings.LapSettingsNumber, new Dictionary<int, RankingTimeResultComponent>());
                        this.estimateBonusAwarded.Add(lapSettings.LapSettingsNumber, new Dictionary<int, Boolean>());
                        this.fastestLap.Add(lapSettings.LapSettingsNumber, new Dictionary<int, TimeSpan>());
                        this.numberOfLapsDoneBeforeAllDoneOne.Add(lapSettings.LapSettingsNumber, new Dictionary<int, int>());
                        this.allCompletedOneLap.Add(lapSettings.LapSettingsNumber, new Dictionary<int, Boolean>());
                        this.incompleteLaps.Add(lapSettings.LapSettingsNumber, new Dictionary<int, int>());
                        this.minLapsPenalties.Add(lapSettings.LapSettingsNumber, new Dictionary<int, ResultDetailTotal>());
                        // Each lap course gets a zero lap count, no ranking component, no estimate
                        // bonus, the MaxValue fastest lap sentinel, zero incomplete laps and no
                        // min laps penalty.
                        foreach (ComplexScoringConfig.LapCourse lapCourse in lapSettings.LapCourse)
                        {
                            if (lapSettings.PerCard)
                            {
                                this.compToLapCount[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, new Dictionary<PunchCompetitor, int>());
                                foreach (PunchCompetitor punchCompetitor in this.Result.PunchCompetitors)
                                    this.compToLapCount[lapSettings.LapSettingsNumber][lapCourse.CourseNumber].Add(punchCompetitor, 0);
                            }
                            else
                                this.entryLapCount[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, 0);

                            this.rankingTimeComponent[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, null);
                            this.estimateBonusAwarded[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, false);
                            this.fastestLap[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, TimeSpan.MaxValue);
                            this.numberOfLapsDoneBeforeAllDoneOne[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, 0);
                            this.allCompletedOneLap[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, false);
                            this.incompleteLaps[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, 0);
                            this.minLapsPenalties[lapSettings.LapSettingsNumber].Add(lapCourse.CourseNumber, null);
                        }
                    }
                }

                /// <summary>
                /// Returns laps done on one lap course: per card it sums every competitor's count,
                /// for example 3 and 2 laps give 5, and otherwise it returns the entry's single
                /// count.
                /// </summary>
                private Int32 TotalLaps(ComplexScoringConfig.LapSettings lapSettings, int lapCourseNumber)
                {
                    if (lapSettings.PerCard)
                    {
                        int lapCount = 0;
                        foreach (PunchCompetitor punchCompetitor in this.Result.PunchCompetitors)
                            lapCount += this.compToLapCount[lapSettings.LapSettingsNumber][lapCourseNumber][punchCompetitor];
                        return lapCount;
                    }
                    else
                        return this.entryLapCount[lapSettings.LapSettingsNumber][lapCourseNumber];
                }

                /// <summary>
                /// Finds the lap course the competitor, or the entry when not per card, is
                /// currently on by matching the stored course number to a LapCourse. For entry-wide
                /// settings comp is not read.
                /// </summary>
                private ComplexScoringConfig.LapCourse CurrentCourse(ComplexScoringConfig.LapSettings lapSettings, PunchCompetitor comp)
                {
                    ComplexScoringConfig.LapCourse currentCourse = null;
                    Int32? courseStep = null;
                    if (lapSettings.PerCard)
                        courseStep = this.compToCurrentCourse[lapSettings.LapSettingsNumber][comp];
                    else
                        courseStep = this.entryCurrentCourse[lapSettings.LapSettingsNumber];
                    // A null step means no course has been chosen yet, so nothing is searched.
                    if (courseStep != null)
                    {
                        foreach (ComplexScoringConfig.LapCourse lapCourse in lapSettings.LapCourse)
                        {
                            if (lapCourse.CourseNumber == courseStep.Value)
                            {
                                currentCourse = lapCourse;
                                break;
                            }
                        }
                    }
                    // With exactly one lap course it is the answer whether or not a course was
                    // chosen; with several and no match the result is null, for example step 4 on
                    // courses 1 and 2.
                    if (currentCourse == null && lapSettings.LapCourse.Length == 1)
                    {
                        currentCourse = lapSettings.LapCourse[0];
                    }
                    return currentCourse;
                }

                /// <summary>
                /// Lap scoring never marks a split invalid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    return false;
                }

            }
        }
    }
}
