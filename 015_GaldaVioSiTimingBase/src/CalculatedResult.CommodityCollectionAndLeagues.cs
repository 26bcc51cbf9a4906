/*
 * Scores three kinds of course rules as nested result processors: commodity collection and
 * delivery, league fixtures, and loyalty-card tiers. Each processor is fed one split at a time
 * through ProcessPunch and keeps running state across those calls, such as commodities held,
 * fixtures played and locations visited. That state is read again in AfterAllPunches,
 * CalculateTotal and ExportColumns. The league and loyalty processors hand level tracking, points
 * and promotion to a LeagueLevelResultComponent built in InitaliseStorage, so that method must run
 * before any punch is processed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class CommodityCollectionResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Pairs a delivery control with one of its bands so the pair can be used as a
                /// dictionary key. Two instances compare equal when they share the control and the
                /// band start time, so a new instance built later finds the counts recorded during
                /// punching.
                /// </summary>
                private class CommodityDeliveryControlRepresentation
                {
                    private CourseControl control;
                    /// <summary>
                    /// Null when the delivery control has no bands at all; the whole control is
                    /// then treated as one unbanded delivery point.
                    /// </summary>
                    private CommodityDeliveryControlBand band;

                    /// <summary>
                    /// Reference equality short-circuits first, which also makes two nulls equal. A
                    /// single null gives false before Equals is reached, because Equals reads
                    /// fields of its argument.
                    /// </summary>
                    public static bool operator ==(CommodityDeliveryControlRepresentation x, CommodityDeliveryControlRepresentation y)
                    {
                        if (Object.ReferenceEquals(x, y))
                        {
                            return true;
                        }
                        if (((object)x == null) || ((object)y == null))
                        {
                            return false;
                        }
                        return x.Equals(y);
                    }
                    public static bool operator !=(CommodityDeliveryControlRepresentation x, CommodityDeliveryControlRepresentation y)
                    {
                        return !(x == y);
                    }
                    public CommodityDeliveryControlRepresentation(CourseControl control, CommodityDeliveryControlBand band)
                    {
                        this.control = control;
                        this.band = band;
                    }
                    public CourseControl Control
                    {
                        get
                        {
                            return control;
                        }
                    }
                    /// <summary>
                    /// Returns null for the unbanded case instead of reading through the missing
                    /// band.
                    /// </summary>
                    public OpenBand OpenBand
                    {
                        get
                        {
                            if (band == null)
                            {
                                return null;
                            }
                            return band.OpenBand;
                        }
                    }
                    /// <summary>
                    /// The band's start time as returned by OpenBandTimeFrom. It is used in
                    /// equality, hashing and export column naming.
                    /// </summary>
                    public TimeSpan BandStart
                    {
                        get
                        {
                            return OpenBandTimeFrom(OpenBand);
                        }
                    }
                    /// <summary>
                    /// Any other type falls back to object equality.
                    /// </summary>
                    public override bool Equals(object obj)
                    {
                        if (obj is CommodityDeliveryControlRepresentation)
                        {
                            return Equals(obj as CommodityDeliveryControlRepresentation);
                        }
                        return base.Equals(obj);
                    }
                    /// <summary>
                    /// Bands are matched only by start time, not by their end. Two bands of one
                    /// control that open at the same time therefore count as the same key.
                    /// </summary>
                    public bool Equals(CommodityDeliveryControlRepresentation obj)
                    {
                        return this.control == obj.control &&
                            OpenBandTimeFrom(OpenBand) == OpenBandTimeFrom(obj.OpenBand);
                    }
                    /// <summary>
                    /// Hashes the same two parts that Equals compares, so equal instances land in
                    /// the same dictionary bucket.
                    /// </summary>
                    public override int GetHashCode()
                    {
                        return control.GetHashCode() ^ OpenBandTimeFrom(OpenBand).GetHashCode();
                    }
                }

                /// <summary>
                /// Runs three independent checks on a valid punch, in this order: collection, then
                /// delivery, then check-not-got. One control can carry more than one role, and a
                /// commodity collected here is already held when the delivery step on the same
                /// punch runs.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid punches neither pick up, deliver nor clear commodities.
                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.CommodityCollectionControl != null)
                        {
                            foreach (CommodityCollectionControl collectionControl in split.CourseControl.ComplexScoringConfig.CommodityCollectionControl)
                            {
                                // Only collection controls that are open for this punch give the
                                // commodity; a closed one leaves no note and no holding.
                                if (CommodityCollectionControlOpen(collectionControl, split))
                                {
                                    split.AddNote(collectionControl.CommodityName + " " + collectionControl.Value.ToString());
                                    foreach (PunchCompetitor punchComp in split.PunchCompetitors)
                                    {
                                        // Each competitor on the punch gets its own copy in the
                                        // per-competitor holdings, which are read when a delivery
                                        // or check is done per card.
                                        commoditiesHeldPerComp[punchComp].Add(collectionControl);
                                    }
                                    // The entry-wide holding grows on every pickup, whichever
                                    // competitor punched.
                                    commoditiesHeldPerEntry.Add(collectionControl);

                                    // With revisits disallowed or only allowed after delivery, the
                                    // control is blocked from further visits; other revisit
                                    // settings leave it open.
                                    switch (Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.RevisitsPerEntry)
                                    {
                                        case CommodityCollectionRevisitType.NotAllowed:
                                        case CommodityCollectionRevisitType.AllowedAfterDelivery:
                                            controlsNotAllowedVisits.Add(split.CourseControl); // standard check won't catch it as the commodity is not delivered
                                            break;
                                    }
                                }
                            }
                        }

                        if (split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl != null)
                        {
                            List<CommodityDeliveryControlRepresentation> commodityDeliveryControlReps = new List<CommodityDeliveryControlRepresentation>();
                            // Builds the delivery points that count at this punch. With no bands
                            // there is exactly one; with bands, only those open at this punch are
                            // kept.
                            if (split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand == null)
                            {
                                commodityDeliveryControlReps.Add(new CommodityDeliveryControlRepresentation(split.CourseControl, null)); // base data repesented without any band
                            }
                            else
                            {
                                foreach (CommodityDeliveryControlBand band in split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand)
                                {
                                    // The band is tested against both the earliest and the latest
                                    // punch time of the split, which can differ when several
                                    // competitors punch together.
                                    if (openBandResultComponent.IsOpen(band.OpenBand,
                                        split.PunchTime(MinOrMax.Min),
                                        split.PunchTime(MinOrMax.Max)))
                                    {
                                        commodityDeliveryControlReps.Add(new CommodityDeliveryControlRepresentation(split.CourseControl, band));
                                    }
                                }
                            }

                            // No open band means the punch delivers nothing. The holdings are
                            // still cleared further down.
                            if (commodityDeliveryControlReps.Count == 0)
                            {
                                split.AddNote("Closed");
                            }
                            else
                            {
                                // PerCard picks whether the punching competitors' own holdings or
                                // the entry-wide holding is used.
                                CommodityCollectionControl[] commoditiesInPossession =
                                    CommodityCollectionControlsHeld(split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.PerCard, split.PunchCompetitors);
                                if (split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.MaximumGroups != null)
                                {
                                    // Limits delivery to the most valuable groups. For example,
                                    // holding A 3, B 6, A 2, B 4 and one item with no group gives
                                    // totals A 5 and B 10.
                                    List<string> groupNames = new List<string>();
                                    Dictionary<string, decimal> groupValues = new Dictionary<string, decimal>();
                                    foreach (CommodityCollectionControl commodityInPossession in commoditiesInPossession)
                                    {
                                        if (!string.IsNullOrEmpty(commodityInPossession.GroupName))
                                        {
                                            if (!groupNames.Contains(commodityInPossession.GroupName))
                                            {
                                                groupNames.Add(commodityInPossession.GroupName);
                                                groupValues.Add(commodityInPossession.GroupName, 0);
                                            }
                                            groupValues[commodityInPossession.GroupName] += commodityInPossession.Value;
                                        }
                                    }

                                    // Trimming happens only when there are more distinct groups
                                    // than allowed. Then every item without a group name is
                                    // dropped too, because only items whose group is among the top
                                    // ranks are copied. In the example, two groups exceed a limit
                                    // of 1, so A and the ungrouped item go.
                                    if (groupNames.Count > split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.MaximumGroups.Value)
                                    {
                                        string[] groupNamesArray = groupNames.ToArray();
                                        // Sorts by total value, largest first, so the groups kept
                                        // are the highest-valued ones. With the totals above and a
                                        // limit of 1, only group B (10) is kept.
                                        Array.Sort(groupNamesArray, (xGroupName, yGroupName) =>
                                        {
                                            return groupValues[yGroupName].CompareTo(groupValues[xGroupName]);
                                        });
                                        List<CommodityCollectionControl> commoditiesInPossessionInLimit = new List<CommodityCollectionControl>();
                                        // Indexing groupNamesArray up to MaximumGroups cannot
                                        // overrun, since this branch is only reached when there
                                        // are more names than the limit.
                                        for (int commmodityInPossessionI = 0; commmodityInPossessionI < split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.MaximumGroups.Value; commmodityInPossessionI++)
                                        {
                                            foreach (CommodityCollectionControl commodityInPossession in commoditiesInPossession)
                                            {
                                                if (commodityInPossession.GroupName == groupNamesArray[commmodityInPossessionI])
                                                {
                                                    commoditiesInPossessionInLimit.Add(commodityInPossession);
                                                }
                                            }
                                        }
                                        // The trimmed list is ordered by group rank, not by the
                                        // order in which items were collected.
                                        commoditiesInPossession = commoditiesInPossessionInLimit.ToArray();
                                    }
                                }

                                if (commoditiesInPossession.Length == 0)
                                {
                                    // Only when this control has a nothing-to-deliver setting does
                                    // an empty hand produce a note or a bonus or penalty;
                                    // otherwise it passes silently.
                                    if (split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityNothingToDeliver != null)
                                    {
                                        if (!string.IsNullOrEmpty(split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityNothingToDeliver.Note))
                                        {
                                            split.AddNote(split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityNothingToDeliver.Note);
                                        }
                                        if (split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityNothingToDeliver.BonusPenaltyTimeOrPoints != null) // normally not
                                        {
                                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                                split,
                                                split.CourseControl,
                                                split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityNothingToDeliver.BonusPenaltyTimeOrPoints,
                                                null);
                                        }
                                    }
                                }
                                else
                                {
                                    // Each held commodity is matched against each open delivery
                                    // point. A commodity is delivered once for every point whose
                                    // band equals the band it was collected under.
                                    foreach (CommodityDeliveryControlRepresentation commodityDeliveryControlRep in commodityDeliveryControlReps)
                                    {
                                        foreach (CommodityCollectionControl commodityInPossession in commoditiesInPossession)
                                        {
                                            // Commodities collected outside any band match only
                                            // the unbanded delivery point, because SameBand treats
                                            // two nulls as equal.
                                            if (SameBand(commodityInPossession.OpenBand, commodityDeliveryControlRep.OpenBand))
                                            {
                                                commoditiesDelivered.Add(commodityInPossession);
                                                // The commodity's value is added to the points set
                                                // named in the course's commodity settings.
                                                new ResultDetail(split).AddPoints(Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.PointsSetNumber, commodityInPossession.Value);

                                                // This count feeds both the bonus ranges applied in
                                                // AfterAllPunches and the count export columns.
                                                countCommoditiesDeliveredPerCDCBand[commodityDeliveryControlRep]++;

                                                // A per-name bonus or penalty is applied once for
                                                // each delivered commodity whose name matches, so
                                                // delivering two of the same name applies it twice.
                                                if (split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryByName != null)
                                                {
                                                    foreach (CommodityDeliveryControlCommodityDeliveryByName perCommodityDelivery in split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryByName)
                                                    {
                                                        if (perCommodityDelivery.CommodityName == commodityInPossession.CommodityName)
                                                        {
                                                            bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                                                split,
                                                                split.CourseControl,
                                                                perCommodityDelivery.BonusPenaltyTimeOrPoints,
                                                                null);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Runs after every valid punch at a delivery control, whether the
                            // control was closed, nothing was held or items were delivered. Held
                            // items never outlast a delivery visit, including items dropped by the
                            // group limit.
                            ClearDownCommoditiesHeld(split.CourseControl.ComplexScoringConfig.CommodityDeliveryControl.PerCard, split.PunchCompetitors);
                        }

                        // A check-not-got control takes away everything held once the named
                        // commodity is found among the holdings, and adds a note naming it.
                        if (split.CourseControl.ComplexScoringConfig.CommodityCheckNotGotControl != null)
                        {
                            CommodityCollectionControl[] commoditiesInPossession =
                                CommodityCollectionControlsHeld(split.CourseControl.ComplexScoringConfig.CommodityCheckNotGotControl.PerCard, split.PunchCompetitors);
                            foreach (CommodityCollectionControl commodityInPossession in commoditiesInPossession)
                            {
                                if (commodityInPossession.CommodityName == split.CourseControl.ComplexScoringConfig.CommodityCheckNotGotControl.CommodityName)
                                {
                                    split.AddNote(split.CourseControl.ComplexScoringConfig.CommodityCheckNotGotControl.CommodityName);
                                    ClearDownCommoditiesHeld(split.CourseControl.ComplexScoringConfig.CommodityCheckNotGotControl.PerCard, split.PunchCompetitors);
                                    // The scan goes over a copy taken before the clear-down, so it
                                    // stops at the first match because the holdings are already
                                    // empty.
                                    break;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Turns each band's delivery count into a score adjustment. It runs once after the
                /// base processing, when every punch has been counted.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    // assocate counts to BonusPenaltyRange
                    foreach (var control in Result.CourseVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.CommodityDeliveryControl != null &&
                            control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand != null)
                        {
                            foreach (var cdc in control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand)
                            {
                                // Bands without ranges get no adjustment split.
                                if (cdc.BonusPenaltyRange != null && cdc.BonusPenaltyRange.Length > 0)
                                {
                                    // Adds one extra split per band, named with the control's
                                    // short name plus " Count". The callback fills that split with
                                    // the range result.
                                    createSplitForAdjustment(
                                        Result,
                                        Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(control) + " Count",
                                        false,
                                        (split) =>
                                        {
                                            // A fresh representation is used as the lookup key;
                                            // value equality on control and band start finds the
                                            // count recorded during punching.
                                            bonusPenaltyRangeResultComponent.AddRangeResultToCurrentSplit(
                                                split,
                                                cdc.BonusPenaltyRange,
                                                countCommoditiesDeliveredPerCDCBand[new CommodityDeliveryControlRepresentation(control, cdc)]);
                                        });
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Two bands are the same when both are null, or when both exist and agree on
                /// whether From and To are set and on their values. One null and one present band
                /// never match.
                /// </summary>
                bool SameBand(OpenBand x, OpenBand y)
                {
                    bool same = true;
                    if (x == null && y == null)
                    {
                        same = true;
                    }
                    else if (x == null && y != null)
                    {
                        same = false;
                    }
                    else if (x != null && y == null)
                    {
                        same = false;
                    }
                    else
                    {
                        // Each check can only clear the flag. Any single difference, in presence
                        // or in value, makes the result false.
                        if (x.From.HasValue != y.From.HasValue)
                        {
                            same = false;
                        }
                        if (x.From.HasValue && y.From.HasValue)
                        {
                            if (x.From.Value != y.From.Value)
                            {
                                same = false;
                            }
                        }
                        if (x.To.HasValue != y.To.HasValue)
                        {
                            same = false;
                        }
                        if (x.To.HasValue && y.To.HasValue)
                        {
                            if (x.To.Value != y.To.Value)
                            {
                                same = false;
                            }
                        }
                    }
                    return same;
                }

                /// <summary>
                /// Adds a value column for every band start and commodity pair, then a count column
                /// for every delivery point that has a count.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    foreach (TimeSpan bandStart in allBandStarts)
                    {
                        string bandSuffix = string.Empty;
                        // A zero band start gets no time suffix, so unbanded columns carry the
                        // plain commodity name.
                        if (bandStart != TimeSpan.Zero)
                        {
                            bandSuffix = " " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, bandStart);
                        }
                        foreach (string commodity in allCommodities)
                        {
                            decimal commodityValue = 0;
                            // Sums every delivered item with this name and band start. For
                            // example, Gold 5 and Gold 3 delivered in the same band give a column
                            // value of 8.
                            foreach (CommodityCollectionControl deliveredCommodity in commoditiesDelivered)
                            {
                                if (deliveredCommodity.CommodityName == commodity &&
                                    OpenBandTimeFrom(deliveredCommodity.OpenBand) == bandStart)
                                {
                                    commodityValue += deliveredCommodity.Value;
                                }
                            }
                            ret.Add(new ExportColumnPoints(
                                Result.CourseVariant.Course,
                                entry,
                                Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.PointsSetNumber,
                                commodityValue,
                                commodity + bandSuffix + " Value"));
                        }
                    }

                    // Columns follow the keys of the count dictionary, so a delivery point that
                    // has no key gets no count column.
                    foreach (CommodityDeliveryControlRepresentation rep in countCommoditiesDeliveredPerCDCBand.Keys)
                    {
                        string bandSuffix = string.Empty;
                        // The null check keeps the unbanded delivery point unsuffixed.
                        if (rep.OpenBand != null && rep.BandStart != TimeSpan.Zero)
                        {
                            bandSuffix = " " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, rep.BandStart);
                        }
                        ret.Add(new ExportColumnInt(
                            entry,
                            countCommoditiesDeliveredPerCDCBand[rep],
                            Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(rep.Control) + bandSuffix + " Count"));
                    }

                    return ret.ToArray();
                }
            }
            /// <summary>
            /// Scores league fixtures. The competitor plays fixtures in the division it is
            /// currently in, earns win or draw points, may need to visit a win point first, and can
            /// be promoted between divisions.
            /// </summary>
            private class LeaguesResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Names of win-point controls already visited, kept across all leagues for the
                /// entry.
                /// </summary>
                private List<string> winPointsVisited;
                /// <summary>
                /// For each league, the index of the furthest fixture reached so far, or -1 before
                /// any fixture is played.
                /// </summary>
                private int[] leagueCurrentFixturePointer;
                /// <summary>
                /// For each league, the indexes of fixtures already played, used to refuse a second
                /// play.
                /// </summary>
                private List<int>[] fixturesPlayedPerLeague;

                /// <summary>
                /// Tracks the current league, its index and points, and applies promotion and
                /// totals.
                /// </summary>
                private LeagueLevelResultComponent leagueLevelResultComponent;

                public LeaguesResultProcessor(
                    SplitWorking.ResultWorking result) : base(result)
                {
                }

                /// <summary>
                /// Applies only to courses that have league settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings != null;
                    }
                }

                /// <summary>
                /// Sizes every per-league array from the configured leagues so they share indexes
                /// with the level component's CurrentLeaguePointer.
                /// </summary>
                public override void InitaliseStorage()
                {
                    winPointsVisited = new List<string>();
                    leagueCurrentFixturePointer = new int[Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.League.Length];
                    fixturesPlayedPerLeague = new List<int>[Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.League.Length];

                    LeagueLevel[] leagueLevels = new LeagueLevel[Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.League.Length];

                    for (int leagueI = 0; leagueI < Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.League.Length; leagueI++)
                    {
                        // -1 sits below every fixture index, so the first fixture played in a
                        // league can always be a win.
                        leagueCurrentFixturePointer[leagueI] = -1;
                        fixturesPlayedPerLeague[leagueI] = new List<int>();
                        leagueLevels[leagueI] = Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.League[leagueI].LeagueLevel;
                    }

                    leagueLevelResultComponent = new LeagueLevelResultComponent(Result.CourseVariant, leagueLevels);
                }

                /// <summary>
                /// A punch is invalid here only if the level component says so.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool ret = false;

                    if (leagueLevelResultComponent.IsInvalid(split))
                    {
                        ret = true;
                    }

                    return ret;
                }

                /// <summary>
                /// The level component sees every punch, even an invalid one. Fixture, win-point
                /// and promotion handling follow only for valid ones, and they use the league the
                /// component now reports as current.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    leagueLevelResultComponent.ProcessPunch(split);

                    if (!split.Invalid)
                    {
                        // process fixtures
                        if (split.CourseControl.ComplexScoringConfig.LeagueControl != null)
                        {
                            // Picks the first league control whose division name matches the
                            // current league. Any other entries for other divisions are ignored
                            // for this punch.
                            LeagueControl leagueControlToPlay = null;
                            foreach (LeagueControl leagueControl in split.CourseControl.ComplexScoringConfig.LeagueControl)
                            {
                                if (leagueControl.DivisionName == leagueLevelResultComponent.CurrentLeagueName)
                                {
                                    leagueControlToPlay = leagueControl;
                                    break;
                                }
                            }
                            if (leagueControlToPlay == null)
                            {
                                split.AddNote("No fixture for " + leagueLevelResultComponent.CurrentLeagueName);
                            }
                            else
                            {
                                split.AddNote(leagueControlToPlay.Fixture);

                                // Find the fixture 
                                int fixturePointer = int.MinValue;
                                // Finds the fixture by name in the current league. int.MinValue
                                // marks the case where no fixture has that name.
                                for (int fixturePointerTest = 0; fixturePointerTest < Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.League[leagueLevelResultComponent.CurrentLeaguePointer].Fixture.Length; fixturePointerTest++)
                                {
                                    if (Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.League[leagueLevelResultComponent.CurrentLeaguePointer].Fixture[fixturePointerTest].Name == leagueControlToPlay.Fixture)
                                    {
                                        fixturePointer = fixturePointerTest;
                                        break;
                                    }
                                }
                                // A fixture name missing from the league adds a note and awards
                                // nothing.
                                if (fixturePointer < 0)
                                {
                                    split.AddNote("Cannot find fixture!");
                                }
                                else
                                {
                                    // A repeated fixture in the same league gives neither points
                                    // nor a change to the furthest index.
                                    if (fixturesPlayedPerLeague[leagueLevelResultComponent.CurrentLeaguePointer].Contains(fixturePointer))
                                    {
                                        split.AddNote("Already played");
                                    }
                                    else
                                    {
                                        fixturesPlayedPerLeague[leagueLevelResultComponent.CurrentLeaguePointer].Add(fixturePointer);

                                        bool fixtureWon = false;
                                        // A win needs the fixture to be at or beyond the furthest
                                        // one reached. For example, after fixture 2 is played,
                                        // fixture 1 can only be a draw. Playing fixture 3 moves
                                        // the furthest index to 3.
                                        if (fixturePointer >= leagueCurrentFixturePointer[leagueLevelResultComponent.CurrentLeaguePointer])
                                        {
                                            leagueCurrentFixturePointer[leagueLevelResultComponent.CurrentLeaguePointer] = fixturePointer;
                                            // With no win point named the fixture is won outright.
                                            // Otherwise the win point must have been visited on an
                                            // earlier punch, because win points are recorded after
                                            // the fixture step.
                                            if (string.IsNullOrEmpty(leagueControlToPlay.WinPointName) ||
                                                winPointsVisited.Contains(leagueControlToPlay.WinPointName))
                                            {
                                                fixtureWon = true;
                                            }
                                        }
                                        split.AddNote(fixtureWon ? "Win" : "Draw");
                                        // Draw points are given for every fixture that is played
                                        // but not won, including ones played out of order.
                                        leagueLevelResultComponent.AddPoints(split, fixtureWon ? Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.WinPoints : Result.CourseVariant.Course.ComplexScoringConfig.LeagueSettings.DrawPoints);
                                    }
                                }
                            }
                        }
                        // process win points
                        if (split.CourseControl.ComplexScoringConfig.LeagueWinControl != null)
                        {
                            // Only the first visit to a win point is recorded; later visits just
                            // add a note.
                            if (winPointsVisited.Contains(split.CourseControl.ComplexScoringConfig.LeagueWinControl.Name))
                            {
                                split.AddNote("Already visited");
                            }
                            else
                            {
                                winPointsVisited.Add(split.CourseControl.ComplexScoringConfig.LeagueWinControl.Name);
                            }
                        }
                        // process promotion
                        if (split.CourseControl.ComplexScoringConfig.LeaguePromotionControl != null)
                        {
                            // Promotion is attempted after the fixture and win-point steps, so
                            // points from this punch are already counted.
                            leagueLevelResultComponent.AttemptPromotion(split);
                        }
                    }
                }

                /// <summary>
                /// The level component adds its own adjustments after the base processing.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    leagueLevelResultComponent.AfterAllPunches(Result, getSplitTotal, createSplitForAdjustment);
                }

                /// <summary>
                /// The total comes entirely from the level component.
                /// </summary>
                public override ModifyTime CalculateTotal(SplitFinal splitFinal)
                {
                    return leagueLevelResultComponent.CalculateTotal(splitFinal);
                }

                /// <summary>
                /// Base footer lines come first, followed by those of the level component.
                /// </summary>
                public override FooterLine[] PrintFooter(SplitTotal splitTotal)
                {
                    List<FooterLine> ret = new List<FooterLine>(base.PrintFooter(splitTotal));
                    ret.AddRange(leagueLevelResultComponent.PrintFooter(Result, splitTotal));
                    return ret.ToArray();
                }

                /// <summary>
                /// Base columns come first, followed by the level component's columns.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {
                    List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    ret.AddRange(leagueLevelResultComponent.ExportColumns(Result, entry, splitTotal));
                    return ret.ToArray();
                }

            }
            private partial class LoyaltyCardResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Records which controls have been punched, so that each loyalty control scores
                /// only once.
                /// </summary>
                private VisitedBeforeComponent visitedBeforeComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

                private LeagueLevelResultComponent leagueLevelResultComponent;
                /// <summary>
                /// For each tier, the locations already scored. The same location can score again
                /// on another tier through a different control.
                /// </summary>
                private List<int>[] locationsVisitedPerTier;

                /// <summary>
                /// Names of collectibles already bought, so that each one can be acquired only
                /// once.
                /// </summary>
                private List<string> collectiblesGot;
                private ResultDetailTotal collectiblesBonus;

                public LoyaltyCardResultProcessor(
                    SplitWorking.ResultWorking result) : base(result)
                {
                }

                /// <summary>
                /// Applies only to courses that have loyalty card settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.LoyaltyCardSettings != null;
                    }
                }

                /// <summary>
                /// Each tier becomes a league level, so tiers share indexes with the level
                /// component's CurrentLeaguePointer and with locationsVisitedPerTier.
                /// </summary>
                public override void InitaliseStorage()
                {
                    visitedBeforeComponent = new VisitedBeforeComponent();
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    collectiblesGot = new List<string>();
                    collectiblesBonus = null;

                    locationsVisitedPerTier = new List<int>[Result.CourseVariant.Course.ComplexScoringConfig.LoyaltyCardSettings.Tier.Length];
                    LeagueLevel[] leagueLevels = new LeagueLevel[Result.CourseVariant.Course.ComplexScoringConfig.LoyaltyCardSettings.Tier.Length];
                    for (int tierI = 0; tierI < Result.CourseVariant.Course.ComplexScoringConfig.LoyaltyCardSettings.Tier.Length; tierI++)
                    {
                        locationsVisitedPerTier[tierI] = new List<int>();
                        leagueLevels[tierI] = Result.CourseVariant.Course.ComplexScoringConfig.LoyaltyCardSettings.Tier[tierI].LeagueLevel;
                    }
                    leagueLevelResultComponent = new LeagueLevelResultComponent(Result.CourseVariant, leagueLevels);
                }

                /// <summary>
                /// Marks a punch invalid for a level problem, for a loyalty control already punched
                /// or whose location already scored in the current tier, or for a collectible that
                /// is already held, not sold in this tier, or costs more than the current points.
                /// All failing reasons still add their notes.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool ret = false;

                    if (leagueLevelResultComponent.IsInvalid(split))
                    {
                        ret = true;
                    }

                    if (split.CourseControl.ComplexScoringConfig.LoyaltyCardControl != null)
                    {
                        if (visitedBeforeComponent.VisitedBefore(split.CourseControl))
                        {
                            split.AddNote("Visited before");
                            ret = true;
                        }
                        else if (locationsVisitedPerTier[leagueLevelResultComponent.CurrentLeaguePointer].Contains(split.CourseControl.ComplexScoringConfig.LoyaltyCardControl.Location))
                        {
                            split.AddNote("Already visited PP this tier");
                            ret = true;
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.LoyaltyCardAccuireCollectible != null)
                    {
                        if (collectiblesGot.Contains(split.CourseControl.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CollectibleName))
                        {
                            split.AddNote("Already acquired");
                            ret = true;
                        }
                        else
                        {
                            int? cost = GetCostForCollectible(split.CourseControl.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CostPerTier);
                            // A null cost means the current tier has no price for this
                            // collectible.
                            if (cost == null)
                            {
                                split.AddNote("Not available on " + leagueLevelResultComponent.CurrentLeagueName);
                                ret = true;
                            }
                            else if (cost.Value > leagueLevelResultComponent.CurrentLeaguePoints)
                            {
                                split.AddNote("Not enough points");
                                ret = true;
                            }
                        }
                    }

                    return ret;
                }

                /// <summary>
                /// The level component sees every punch first. Valid punches then earn location
                /// points, spend points on collectibles and may attempt promotion, in that order.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    leagueLevelResultComponent.ProcessPunch(split);

                    if (!split.Invalid)
                    {
                        if (split.CourseControl.ComplexScoringConfig.LoyaltyCardControl != null)
                        {
                            visitedBeforeComponent.AddControlVisit(split.CourseControl);
                            // The location is recorded under the tier current at this punch. This
                            // is what blocks a second scoring of it within that tier.
                            locationsVisitedPerTier[leagueLevelResultComponent.CurrentLeaguePointer].Add(split.CourseControl.ComplexScoringConfig.LoyaltyCardControl.Location);

                            leagueLevelResultComponent.AddPoints(split, split.CourseControl.ComplexScoringConfig.LoyaltyCardControl.Points);
                        }
                        if (split.CourseControl.ComplexScoringConfig.LoyaltyCardAccuireCollectible != null)
                        {
                            collectiblesGot.Add(split.CourseControl.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CollectibleName);
                            int? cost = GetCostForCollectible(split.CourseControl.ComplexScoringConfig.LoyaltyCardAccuireCollectible.CostPerTier);
                            if (cost != null)
                            {
                                // The cost is charged as negative points in the current tier. For
                                // example, 10 points and a cost of 4 leave 6.
                                leagueLevelResultComponent.AddPoints(split, -cost.Value);
                            }
                        }
                        // process promotion
                        if (split.CourseControl.ComplexScoringConfig.LeaguePromotionControl != null)
                        {
                            leagueLevelResultComponent.AttemptPromotion(split);
                        }
                    }
                }

                /// <summary>
                /// Returns the cost for the first entry whose tier name matches the current tier,
                /// or null when no entry matches.
                /// </summary>
                private int? GetCostForCollectible(LoyaltyCardAccuireCollectibleCostPerTier[] costs)
                {
                    foreach (LoyaltyCardAccuireCollectibleCostPerTier cost in costs)
                    {
                        if (cost.TierName == leagueLevelResultComponent.CurrentLeagueName)
                        {
                            return cost.Cost;
                        }
                    }
                    return null;
                }

            }
        }
    }
}
