/*
 * Enforces the commodity-collection rules on each punched control of a course whose complex
 * scoring config has commodity-collection settings. IsInvalid reads fields that InitaliseStorage
 * creates, so InitaliseStorage must run first. InitaliseStorage builds an empty held-commodity
 * list for the whole entry and one for each punching competitor, a zero delivery count for each
 * delivery control or delivery band, and the distinct commodity names and sorted band start times
 * found on the course. IsInvalid checks every collection control on the punched control that is
 * open at the punch time against the revisit rule, the one-of-each-commodity rule and the
 * per-entry commodity limit. The held lists and the list of refused revisits are shared state that
 * the helpers read and clear, either for the entry or for the given competitors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class CommodityCollectionResultProcessor : ResultProcessorBase
            {
                public CommodityCollectionResultProcessor(SplitWorking.ResultWorking result) : base(result)
                {

                }
                /// <summary>
                /// True only when the course has commodity-collection settings; IsInvalid and
                /// ClearDownCommoditiesHeld read those settings without a null check.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings != null; }
                }
                /// <summary>
                /// Decides whether a collection control's band is open, given a split's earliest
                /// and latest punch times; CommodityCollectionControlOpen uses it.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                /// <summary>
                /// Distinct commodity names in the order first met on the course, and distinct band
                /// start times sorted ascending; InitaliseStorage fills both.
                /// </summary>
                private String[] allCommodities;
                private TimeSpan[] allBandStarts;
                /// <summary>
                /// Controls whose revisit is refused under the NotAllowed and AllowedAfterDelivery
                /// revisit types; ClearDownCommoditiesHeld empties it only under
                /// AllowedAfterDelivery.
                /// </summary>
                private List<CourseControl> controlsNotAllowedVisits;
                /// <summary>
                /// Collection controls held by each competitor, keyed by every competitor of the
                /// result at initialisation; indexing with any other competitor throws
                /// KeyNotFoundException.
                /// </summary>
                private Dictionary<PunchCompetitor, List<ComplexScoringConfig.CommodityCollectionControl>> commoditiesHeldPerComp;
                /// <summary>
                /// Collection controls held by the entry as a whole; the per-entry limit counts the
                /// distinct commodity names in this list, not its length.
                /// </summary>
                private List<ComplexScoringConfig.CommodityCollectionControl> commoditiesHeldPerEntry;
                private List<ComplexScoringConfig.CommodityCollectionControl> commoditiesDelivered;
                /// <summary>
                /// Delivery counts with one key per delivery control that has no bands and one key
                /// per band of a banded delivery control, each starting at zero.
                /// </summary>
                private Dictionary<CommodityDeliveryControlRepresentation, Int32> countCommoditiesDeliveredPerCDCBand;
                /// <summary>
                /// Rebuilds every field from new, so calling it again resets held, delivered and
                /// revisit tracking for the next entry.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.openBandResultComponent = new OpenBandResultComponent();
                    this.bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.controlsNotAllowedVisits = new List<CourseControl>();
                    this.commoditiesHeldPerComp = new Dictionary<PunchCompetitor, List<ComplexScoringConfig.CommodityCollectionControl>>();
                    // One empty list per competitor, so later indexing by any of these competitors
                    // finds a list.
                    foreach (PunchCompetitor pc in this.Result.PunchCompetitors)
                    {
                        this.commoditiesHeldPerComp.Add(pc, new List<ComplexScoringConfig.CommodityCollectionControl>());
                    }
                    this.commoditiesHeldPerEntry = new List<ComplexScoringConfig.CommodityCollectionControl>();
                    this.commoditiesDelivered = new List<ComplexScoringConfig.CommodityCollectionControl>();
                    this.countCommoditiesDeliveredPerCDCBand = new Dictionary<CommodityDeliveryControlRepresentation, int>();
                    {
                        List<String> allCommodities = new List<string>();
                        List<TimeSpan> allBandStarts = new List<TimeSpan>();
                        foreach (CourseControl cc in this.Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.CommodityCollectionControl != null)
                            {
                                foreach (ComplexScoringConfig.CommodityCollectionControl ccc in cc.ComplexScoringConfig.CommodityCollectionControl)
                                {
                                    if (!allCommodities.Contains(ccc.CommodityName))
                                    {
                                        allCommodities.Add(ccc.CommodityName);
                                    }
                                    // A collection control with no band or no From time counts as
                                    // starting at zero, so it shares a start with any band that
                                    // begins at zero.
                                    TimeSpan bandStart = TimeSpan.Zero;
                                    if (ccc.OpenBand != null && ccc.OpenBand.From != null)
                                    {
                                        bandStart = ccc.OpenBand.From.Value;
                                    }
                                    // Only distinct start times are kept. For example, bands from
                                    // 0:30, none and 0:15 give 0:30, 0:00, 0:15, which the sort
                                    // below turns into 0:00, 0:15, 0:30.
                                    if (!allBandStarts.Contains(bandStart))
                                    {
                                        allBandStarts.Add(bandStart);
                                    }
                                }
                            }

                            if (cc.ComplexScoringConfig.CommodityDeliveryControl != null)
                            {
                                // A delivery control without bands gets a single key with a null
                                // band; Dictionary.Add throws if two keys compare equal.
                                if (cc.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand == null)
                                {
                                    this.countCommoditiesDeliveredPerCDCBand.Add(new CommodityDeliveryControlRepresentation(cc, null), 0);
                                }
                                else
                                {
                                    foreach (ComplexScoringConfig.CommodityDeliveryControlBand cdcb in cc.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand)
                                    {
                                        this.countCommoditiesDeliveredPerCDCBand.Add(new CommodityDeliveryControlRepresentation(cc, cdcb), 0);
                                    }
                                }
                            }
                        }
                        this.allCommodities = allCommodities.ToArray();
                        this.allBandStarts = allBandStarts.ToArray();
                        Array.Sort(this.allBandStarts);
                    }
                }
                /// <summary>
                /// Uses the same zero default as InitaliseStorage: no band, or a band with no From,
                /// gives TimeSpan.Zero.
                /// </summary>
                private static TimeSpan OpenBandTimeFrom(ComplexScoringConfig.OpenBand band)
                {
                    return band == null || band.From == null ? TimeSpan.Zero : band.From.Value;
                }
                /// <summary>
                /// A control with no band is always open; otherwise the band is judged against the
                /// split's minimum and maximum punch times.
                /// </summary>
                private Boolean CommodityCollectionControlOpen(ComplexScoringConfig.CommodityCollectionControl ccc, SplitWorking split)
                {
                    return ccc.OpenBand == null ? true : this.openBandResultComponent.IsOpen(ccc.OpenBand, split.PunchTime(CalculatedResult.MinOrMax.Min), split.PunchTime(CalculatedResult.MinOrMax.Max));
                }
                /// <summary>
                /// Returns a new array: the entry's held list when perComp is false, otherwise the
                /// punching competitors' lists joined in order with duplicates kept; e.g. A holding
                /// [x] and B holding [x, y] gives [x, x, y].
                /// </summary>
                private ComplexScoringConfig.CommodityCollectionControl[] CommodityCollectionControlsHeld(Boolean perComp, PunchCompetitor[] compsPunched)
                {
                    if (!perComp)
                    {
                        return this.commoditiesHeldPerEntry.ToArray();
                    }
                    else
                    {
                        List<ComplexScoringConfig.CommodityCollectionControl> commodityCollectionControls = new List<ComplexScoringConfig.CommodityCollectionControl>();
                        foreach (PunchCompetitor pc in compsPunched)
                        {
                            commodityCollectionControls.AddRange(this.commoditiesHeldPerComp[pc]);
                        }
                        return commodityCollectionControls.ToArray();
                    }
                }
                /// <summary>
                /// Empties held commodities for the entry or only for the given competitors. Under
                /// AllowedAfterDelivery it also forgets visited controls so they may be punched
                /// again; the other revisit types keep that list.
                /// </summary>
                private void ClearDownCommoditiesHeld(Boolean perComp, PunchCompetitor[] compsPunched)
                {
                    ComplexScoringConfig.CommodityCollectionRevisitType cccrt = this.Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.RevisitsPerEntry;
                    switch (cccrt)
                    {
                        case ComplexScoringConfig.CommodityCollectionRevisitType.AllowedAfterDelivery:
                            this.controlsNotAllowedVisits.Clear();
                            break;
                    }
                    if (!perComp)
                    {
                        this.commoditiesHeldPerEntry.Clear();
                    }
                    else
                    {
                        foreach (PunchCompetitor pc in compsPunched)
                        {
                            this.commoditiesHeldPerComp[pc].Clear();
                        }
                    }
                }
                /// <summary>
                /// Checks each collection control on the punched control, but only those open at
                /// the punch time. The flag accumulates without stopping early, so every breached
                /// rule adds its own note.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    Boolean invalid = false;
                    if (split.CourseControl.ComplexScoringConfig.CommodityCollectionControl != null)
                    {
                        foreach (ComplexScoringConfig.CommodityCollectionControl ccc in split.CourseControl.ComplexScoringConfig.CommodityCollectionControl)
                        {
                            if (CommodityCollectionControlOpen(ccc, split))
                            {
                                ComplexScoringConfig.CommodityCollectionRevisitType cccrt = this.Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.RevisitsPerEntry;
                                switch (cccrt)
                                {
                                    case ComplexScoringConfig.CommodityCollectionRevisitType.NotAllowed:
                                    case ComplexScoringConfig.CommodityCollectionRevisitType.AllowedAfterDelivery:
                                        // A control on the refused list is invalid under both
                                        // NotAllowed and AllowedAfterDelivery; any other revisit
                                        // type skips this check.
                                        if (this.controlsNotAllowedVisits.Contains(split.CourseControl))
                                        {
                                            split.AddNote("Already visited " + this.Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(split.CourseControl));
                                            invalid = true;
                                        }
                                        break;
                                }
                                // Compares against each punching competitor's own held list,
                                // adding one note for every held control with the same commodity
                                // name.
                                if (this.Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.OnlyOneOfEachCommodityPerCard)
                                {
                                    foreach (PunchCompetitor pc in split.PunchCompetitors)
                                    {
                                        foreach (ComplexScoringConfig.CommodityCollectionControl ccchld in this.commoditiesHeldPerComp[pc])
                                        {
                                            if (ccchld.CommodityName == ccc.CommodityName)
                                            {
                                                split.AddNote("Already got " + ccc.CommodityName);
                                                invalid = true;

                                            }
                                        }
                                    }
                                }
                                // Counts the distinct commodity names the entry holds. E.g. with a
                                // limit of 2 and held controls for A, A and B, the count is 2, so
                                // any further open collection is invalid, even one for A.
                                if (this.Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.MaxCommoditiesPerEntry != null)
                                {
                                    List<String> commoditiesHeldPerEntryUnique = new List<string>();
                                    foreach (ComplexScoringConfig.CommodityCollectionControl ccchld in this.commoditiesHeldPerEntry)
                                    {
                                        if (!commoditiesHeldPerEntryUnique.Contains(ccchld.CommodityName))
                                        {
                                            commoditiesHeldPerEntryUnique.Add(ccchld.CommodityName);
                                        }
                                    }
                                    if (commoditiesHeldPerEntryUnique.Count >= this.Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.MaxCommoditiesPerEntry.Value)
                                    {
                                        split.AddNote("Already got " + this.Result.CourseVariant.Course.ComplexScoringConfig.CommodityCollectionSettings.MaxCommoditiesPerEntry.Value.ToString());
                                        invalid = true;
                                    }
                                }
                            }
                        }
                    }
                    return invalid;
                }
            }
        }
    }
}
