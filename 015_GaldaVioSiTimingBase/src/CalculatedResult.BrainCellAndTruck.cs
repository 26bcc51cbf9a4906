/*
 * Scores the brain cell and truck parts of a course's complex scoring, and sets up a snakes and
 * ladders processor. The brain cell processor records when each cell is visited, whether it was
 * answered correctly and how long it took. It penalises a punch that comes too soon after an
 * incorrect one, and adds adjustment splits for unvisited cells and for cells visited out of
 * ascending number order. The truck processor keeps a truck type, a cargo list and fuel and rest
 * stop counters, either per punch competitor (PerCard) or once for the whole entry. Depot,
 * warehouse, stop, low bridge and delivery controls change that state as punches arrive, and a
 * bonus/penalty range on the count of completed deliveries is added after all punches.
 * InitaliseStorage must run before any punch, because every other member reads the stores it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using System.Text.RegularExpressions;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Provides results calulation for different scoring types
    /// </summary>
    public static partial class CalculatedResult
    {
        static partial class ResultProcessorContainerComplex
        {
            partial class BrainCellResultProcessor : CalculatedResult.ResultProcessorBase
            {
                /// <summary>
                /// Penalises a punch that comes too soon after this cell's last incorrect answer,
                /// and only when the cell has a MinTimeAfterIncorrect rule and both the last
                /// incorrect time and this punch time are known. For example, with MinTime 2:00, a
                /// last incorrect at 10:00 and a punch at 11:30, diff is 1:30. The split gets the
                /// note "Only" with 1:30, and if a TimeBandControl is set, the time band component
                /// is given the 0:30 shortfall. Its result joins the cell's penalty list, which is
                /// exported as BCPenalty.
                /// </summary>
                void CheckLastIncorrectTime(SplitWorking split, int brainCellNumber, TimeSpan? punchTime)
                {
                    // The cell number must be configured in BrainCellSettings. GetBrainCell
                    // returns null for an unknown number, and the member access here needs an
                    // object.
                    if (GetBrainCell(brainCellNumber).MinTimeAfterIncorrect != null)
                    {
                        if ((brainCellLastIncorrects[brainCellNumber] != null) && (punchTime != null))
                        {
                            // Both casts are safe only because the null checks just above passed.
                            // A negative diff (punch before the last incorrect) is also below
                            // MinTime and so is penalised.
                            TimeSpan diff = (TimeSpan)punchTime - (TimeSpan)brainCellLastIncorrects[brainCellNumber];
                            if (diff < GetBrainCell(brainCellNumber).MinTimeAfterIncorrect.MinTime)
                            {
                                // The shown gap uses the combined event's display format for
                                // elapsed times, so it matches other times in the results.
                                split.AddNote("Only " + Result.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, diff));
                                if (GetBrainCell(brainCellNumber).MinTimeAfterIncorrect.TimeBandControl != null)
                                {
                                    // The amount passed to the band is MinTime − diff, the time
                                    // still owed, not the gap itself. So a punch further from the
                                    // limit gets a larger amount.
                                    brainCellPenalties[brainCellNumber].Add(timeBandResultComponent.ProcessPunch(split, GetBrainCell(brainCellNumber).MinTimeAfterIncorrect.MinTime - diff, GetBrainCell(brainCellNumber).MinTimeAfterIncorrect.TimeBandControl));
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Records the cell's correctness and appends it to the visit order on every call,
                /// even when no times are known. The time taken is outTime minus the cell's stored
                /// start time, for example start 5:00 and out 7:15 give 2:15. That value is stored
                /// for export and returned. It returns null, and stores nothing, when either time
                /// is missing. A cell handled twice appears twice in the visit order, and this
                /// matters to the incorrect order check.
                /// </summary>
                TimeSpan? CalcAndStoreTimeTaken(int brainCellNumber, TimeSpan? outTime, bool correct)
                {
                    // A non-null entry here is what later marks the cell as visited.
                    // AfterAllPunches treats null as not visited, and ExportColumns uses true or
                    // false to pick which time column gets the time.
                    brainCellsCorrect[brainCellNumber] = correct;
                    brainCellsOrderVisited.Add(brainCellNumber);
                    TimeSpan? timeTaken = null;
                    if (outTime != null)
                    {
                        if (brainCellsStartTimes[brainCellNumber] != null)
                        {
                            timeTaken = (TimeSpan)outTime - (TimeSpan)brainCellsStartTimes[brainCellNumber];
                            brainCellTimeTakens[brainCellNumber] = timeTaken;
                        }
                    }
                    return timeTaken;
                }

                /// <summary>
                /// Runs the base adjustments first, then adds brain cell adjustments. There is one
                /// "BC&lt;number&gt;" split for each configured cell that has a NotVisitedPenalty
                /// and was never passed to CalcAndStoreTimeTaken, and a single "Incorrect Order"
                /// split when the visit order ever goes down.
                /// </summary>
                public override void AfterAllPunches(CalculatedResult.GetSplitTotalDelegate getSplitTotal, CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    // Check for brain cells not visited
                    foreach (ComplexScoringConfig.BrainCellSettingsBrainCell bc in Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings.BrainCell)
                    {
                        if (GetBrainCell(bc.BrainCellNumber).NotVisitedPenalty != null)
                        {
                            if (brainCellsCorrect[bc.BrainCellNumber] == null)
                            {
                                // The delegate runs against the newly created adjustment split. It
                                // adds the "Not visited" note and puts the cell's penalty into the
                                // same per-cell list that late punch penalties use, so BCPenalty
                                // export totals both.
                                createSplitForAdjustment(Result, "BC" + bc.BrainCellNumber.ToString(), false,
                                delegate(CalculatedResult.SplitWorking split)
                                {
                                    split.AddNote("Not visited");
                                    brainCellPenalties[bc.BrainCellNumber].Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, GetBrainCell(bc.BrainCellNumber).NotVisitedPenalty.BonusPenaltyTimeOrPoints));
                                });
                            }
                        }
                    }

                    // Check for incorrect order
                    if (Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings.IncorrectOrder != null)
                    {
                        // Scans adjacent pairs in visit order and flags the first drop. Visits
                        // 1,3,2 fail at the pair (3,2). Visits 1,3,5 pass, because gaps are
                        // allowed, and 1,1,2 pass, because a repeat is not a drop. Fewer than two
                        // visits can never be incorrect.
                        bool incorrectOrder = false;
                        for (int i = 1; i < brainCellsOrderVisited.Count; i++)
                        {
                            if (brainCellsOrderVisited[i] < brainCellsOrderVisited[i - 1])
                            {
                                incorrectOrder = true;
                                break;
                            }
                        }
                        if (incorrectOrder)
                        {
                            createSplitForAdjustment(Result, "Incorrect Order", false,
                            delegate(CalculatedResult.SplitWorking split)
                            {
                                // The field is set only when this split is created. ExportColumns
                                // reads it whenever an IncorrectOrder rule exists, whether or not
                                // the order was wrong.
                                incorrectOrderPenalty = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings.IncorrectOrder.BonusPenaltyTimeOrPoints);
                            });
                        }
                    }
                }

                /// <summary>
                /// For each configured cell, in configuration order, adds four column groups: time
                /// taken if correct, time taken if not correct, the cell's penalty total and the
                /// cell's bonus total. After all cells, it adds the incorrect order penalty columns
                /// when that rule exists. Column names carry the cell number so each cell's group
                /// stays separate.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));
                    foreach (ComplexScoringConfig.BrainCellSettingsBrainCell bc in Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings.BrainCell)
                    {
                        // Comparing the nullable flag with true, and with false on the next line,
                        // leaves an unvisited cell (null) with no time in either column. A visited
                        // cell fills exactly one of the two.
                        columns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, (brainCellsCorrect[bc.BrainCellNumber] == true) ? brainCellTimeTakens[bc.BrainCellNumber] : (TimeSpan?)null, "BCTimeCorrect " + bc.BrainCellNumber.ToString()));
                        columns.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, (brainCellsCorrect[bc.BrainCellNumber] == false) ? brainCellTimeTakens[bc.BrainCellNumber] : (TimeSpan?)null, "BCTimeNotCorrect " + bc.BrainCellNumber.ToString()));
                        // The penalty list is copied to an array and wrapped in a fresh
                        // ResultDetailTotal, so exporting does not change the stored list.
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, brainCellPenalties[bc.BrainCellNumber].ToArray()), "BCPenalty " + bc.BrainCellNumber.ToString(), false));
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, brainCellCorrectBonuses[bc.BrainCellNumber].ToArray()), "BCBonus " + bc.BrainCellNumber.ToString(), false));
                    }
                    if (Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings.IncorrectOrder != null)
                    {
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, incorrectOrderPenalty, "BCIncorrectOrder", false));
                    }
                    return columns.ToArray();
                }

                /// <summary>
                /// Linear search of the configured cells that returns the first one with this
                /// number, or null when none matches. Callers in this class call it again for each
                /// property rather than keeping the result.
                /// </summary>
                private ComplexScoringConfig.BrainCellSettingsBrainCell GetBrainCell(int brainCellNumber)
                {
                    return Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.BrainCellSettings.BrainCell, delegate(ComplexScoringConfig.BrainCellSettingsBrainCell findBrainCell) { return (findBrainCell.BrainCellNumber == brainCellNumber); });
                }
            }

            /// <summary>
            /// Truck scoring: a competitor picks up a truck at a depot and loads goods at
            /// warehouses within the truck's weight limits. Passing fuel and rest stops builds up
            /// counters, and low bridges penalise matching truck types. Delivering a matching cargo
            /// earns a bonus once for each delivery control.
            /// </summary>
            class TruckResultProcessor : CalculatedResult.ResultProcessorBase
            {
                private TimeControlResultComponent timeControlComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private OpenBandResultComponent openBandResultComponent;

                /// <summary>
                /// Cargo loaded at one warehouse punch: the good type and the weight summed from
                /// that control's open bands. It cannot be changed after construction. In PerCard
                /// mode one instance is shared by every competitor on the split.
                /// </summary>
                class Cargo
                {
                    private string good;
                    private decimal weight;
                    public Cargo(string good, decimal weight)
                    {
                        this.good = good;
                        this.weight = weight;
                    }
                    public string Good { get { return good; } }
                    public decimal Weight { get { return weight; } }
                }

                // for per-card prog
                private Dictionary<PunchCompetitor, ComplexScoringConfig.TruckType> compToTruckType;
                /// <summary>
                /// PerCard stores are keyed by each of the result's punch competitors, and
                /// InitaliseStorage adds them all. Any competitor on a split must be one of those,
                /// or the indexer lookups throw.
                /// </summary>
                private Dictionary<PunchCompetitor, List<Cargo>> compToCargos;
                private Dictionary<PunchCompetitor, int> compToFuelStops;
                private Dictionary<PunchCompetitor, int> compToRestStops;

                // for non-per-card prog
                private ComplexScoringConfig.TruckType entryTruckType;
                /// <summary>
                /// Entry-wide state is used instead of the dictionaries when PerCard is false. Only
                /// one of the two sets is filled, based on the mode read once in InitaliseStorage.
                /// </summary>
                private List<Cargo> entryCargos;
                private int entryFuelStops;
                private int entryRestStops;

                // both
                private Dictionary<ComplexScoringConfig.TruckDeliveryControl, ResultDetailTotal> deliveriesComplete;

                /// <summary>
                /// Collects every bridge collision penalty from any competitor and control, so the
                /// export can show one total.
                /// </summary>
                private List<ResultDetail> lowBridgePensTotal;

                public TruckResultProcessor(CalculatedResult.SplitWorking.ResultWorking result) : base(result) { }
                /// <summary>
                /// Every other member reads TruckSettings without a null check, so they depend on
                /// this condition being true.
                /// </summary>
                public override bool ProcessorApplies { get { return (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings != null); } }

                /// <summary>
                /// Creates the scoring components and state stores, and gives each competitor
                /// (PerCard) or the entry the StartWithTruck type with empty cargo and zero stop
                /// counts. An empty or unknown starting name gives a null truck, so any warehouse
                /// punch before a depot is invalid with "No truck".
                /// </summary>
                public override void InitaliseStorage()
                {
                    timeControlComponent = new TimeControlResultComponent();
                    bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    openBandResultComponent = new OpenBandResultComponent();
                    compToTruckType = new Dictionary<PunchCompetitor, ComplexScoringConfig.TruckType>();
                    compToCargos = new Dictionary<PunchCompetitor, List<Cargo>>();
                    compToFuelStops = new Dictionary<PunchCompetitor, int>();
                    compToRestStops = new Dictionary<PunchCompetitor, int>();
                    deliveriesComplete = new Dictionary<ComplexScoringConfig.TruckDeliveryControl, ResultDetailTotal>();
                    lowBridgePensTotal = new List<ResultDetail>();
                    if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                    {
                        foreach (PunchCompetitor pc in Result.PunchCompetitors)
                        {
                            compToTruckType.Add(pc, FindTruckType(Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.StartWithTruck));
                            compToCargos.Add(pc, new List<Cargo>());
                            compToFuelStops.Add(pc, 0);
                            compToRestStops.Add(pc, 0);
                        }
                    }
                    else
                    {
                        entryTruckType = FindTruckType(Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.StartWithTruck);
                        entryCargos = new List<Cargo>();
                        entryFuelStops = 0;
                        entryRestStops = 0;
                    }
                }

                /// <summary>
                /// Sums the Weight of every warehouse band whose OpenBand is open for the split's
                /// punch time range (min to max). For example, bands of 10 and 5 where only the
                /// first is open give 10. If both are open they give 15, and if none is open they
                /// give 0.
                /// </summary>
                private decimal WarehouseControlWeight(CalculatedResult.SplitWorking split)
                {
                    decimal weight = 0;
                    foreach (ComplexScoringConfig.TruckWarehouseWeightBand twwb in split.CourseControl.ComplexScoringConfig.TruckWarehouseControl.TruckWarehouseWeightBand)
                    {
                        bool inBand = openBandResultComponent.IsOpen(twwb.OpenBand, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max));
                        if (inBand)
                        {
                            weight += twwb.Weight;
                        }
                    }
                    return weight;
                }

                /// <summary>
                /// In PerCard mode the split is invalid if any competitor's truck would be invalid
                /// at this warehouse. Every competitor is checked, since the check adds notes and
                /// can clear overweight cargo.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool inval = false;
                    if (split.CourseControl.ComplexScoringConfig.TruckWarehouseControl != null)
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (PunchCompetitor pc in split.PunchCompetitors)
                            {
                                // The check is put before the || so short-circuit evaluation never
                                // skips it once inval is already true.
                                inval = IsInvalidWarehouseControl(split, compToTruckType[pc], compToCargos[pc]) || inval;
                            }
                        }
                        else
                        {
                            // In entry mode a single check covers the split. Its notes and any
                            // cargo clearing apply to the shared entry state.
                            inval = inval || IsInvalidWarehouseControl(split, entryTruckType, entryCargos);
                        }
                    }
                    return inval;
                }
                /// <summary>
                /// Tests in order: no truck, then an existing load when multiple cargo is not
                /// allowed, then total weight (this warehouse's weight plus everything carried)
                /// against the truck's limits. Both limits are inclusive. For example, with limits
                /// 10 to 30, carrying 20 and loading 15 gives 35, which is "Weight exceeded". Only
                /// the first failing rule adds a note.
                /// </summary>
                private bool IsInvalidWarehouseControl(SplitWorking split, ComplexScoringConfig.TruckType truckType, List<Cargo> cargos)
                {
                    bool invalid = false;
                    if (truckType == null)
                    {
                        split.AddNote("No truck");
                        invalid = true;
                    }
                    else if ((cargos.Count > 0) && (!Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.MultipleCargoAllowed))
                    {
                        split.AddNote("Already got " + Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.GoodsName);
                        invalid = true;
                    }
                    else
                    {
                        decimal weight = WarehouseControlWeight(split);
                        foreach (Cargo c in cargos)
                        {
                            weight += c.Weight;
                        }
                        if (weight < truckType.WeightMin)
                        {
                            split.AddNote("Underweight");
                            invalid = true;
                        }
                        else
                        {
                            if (weight > truckType.WeightMax)
                            {
                                split.AddNote("Weight exceeded");
                                invalid = true;
                                if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.OverWeightCargoLost)
                                {
                                    // The list passed in is the stored one, so clearing it here
                                    // drops the carried cargo for later punches as well.
                                    cargos.Clear();
                                }
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Exact, case-sensitive name match that returns the first configured truck type
                /// with that name. A null or empty name, or no match, gives null.
                /// </summary>
                private ComplexScoringConfig.TruckType FindTruckType(string truckName)
                {
                    if (!string.IsNullOrEmpty(truckName))
                    {
                        foreach (ComplexScoringConfig.TruckType tt in Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.TruckType)
                        {
                            if (tt.Name == truckName)
                            {
                                return tt;
                            }
                        }
                    }
                    return null;
                }

                /// <summary>
                /// One control can have several truck roles. They are handled in a fixed order:
                /// depot, warehouse, stop, low bridge, delivery. So a depot clears state before a
                /// warehouse on the same control loads onto the new truck. Each role is skipped on
                /// an invalid split, except that a delivery control always unloads the cargo at the
                /// end.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    if ((split.CourseControl.ComplexScoringConfig.TruckDepotControl != null) && (!split.Invalid))
                    {
                        ComplexScoringConfig.TruckType newTruckType = FindTruckType(split.CourseControl.ComplexScoringConfig.TruckDepotControl.TruckType);
                        // An unknown depot truck name only adds a note, and the current truck,
                        // cargo and counters stay as they were.
                        if (newTruckType == null)
                        {
                            split.AddNote("Unknown truck type " + split.CourseControl.ComplexScoringConfig.TruckDepotControl.TruckType);
                        }
                        else if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (PunchCompetitor pc in split.PunchCompetitors)
                            {
                                compToTruckType[pc] = newTruckType;
                                // Changing truck discards the cargo and resets both stop counters,
                                // so stops made before the change do not count toward later
                                // deliveries.
                                compToCargos[pc].Clear();
                                compToFuelStops[pc] = 0;
                                compToRestStops[pc] = 0;
                            }
                        }
                        else
                        {
                            entryTruckType = newTruckType;
                            entryCargos.Clear();
                            entryFuelStops = 0;
                            entryRestStops = 0;
                        }
                    }
                    if ((split.CourseControl.ComplexScoringConfig.TruckWarehouseControl != null) && (!split.Invalid))
                    {
                        // The weight is worked out again here rather than taken from the validity
                        // check. With weight 15, a unit of "kg" and a goods name of "boxes", the
                        // note reads "15kg boxes loaded".
                        decimal weight = WarehouseControlWeight(split);
                        Cargo cargo = new Cargo(split.CourseControl.ComplexScoringConfig.TruckWarehouseControl.GoodType, weight);
                        split.AddNote(weight.ToString() + Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.WeightUnit + " " + Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.GoodsName + " loaded");
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (PunchCompetitor pc in split.PunchCompetitors)
                            {
                                // Loading resets the fuel and rest counters, so MatchCargo only
                                // counts stops made since the latest load or truck change.
                                compToCargos[pc].Add(cargo);
                                compToFuelStops[pc] = 0;
                                compToRestStops[pc] = 0;
                            }
                        }
                        else
                        {
                            entryCargos.Add(cargo);
                            entryFuelStops = 0;
                            entryRestStops = 0;
                        }
                    }
                    if ((split.CourseControl.ComplexScoringConfig.TruckStopControl != null) && (!split.Invalid))
                    {
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (PunchCompetitor pc in split.PunchCompetitors)
                            {
                                // Fuel and Rest are checked separately, so a control with both
                                // flags adds one to each counter.
                                if (split.CourseControl.ComplexScoringConfig.TruckStopControl.Fuel)
                                {
                                    compToFuelStops[pc] += 1;
                                }
                                if (split.CourseControl.ComplexScoringConfig.TruckStopControl.Rest)
                                {
                                    compToRestStops[pc] += 1;
                                }
                            }
                        }
                        else
                        {
                            if (split.CourseControl.ComplexScoringConfig.TruckStopControl.Fuel)
                            {
                                entryFuelStops += 1;
                            }
                            if (split.CourseControl.ComplexScoringConfig.TruckStopControl.Rest)
                            {
                                entryRestStops += 1;
                            }
                        }
                    }

                    // Low bridge
                    if ((split.CourseControl.ComplexScoringConfig.TruckLowBridgeControl != null) && (!split.Invalid))
                    {
                        // A control may list several low bridges. Each is checked against each
                        // competitor's truck, so a split with several competitors on the
                        // restricted type gets one note and one penalty for each competitor.
                        foreach (ComplexScoringConfig.TruckLowBridgeControl tlbc in split.CourseControl.ComplexScoringConfig.TruckLowBridgeControl)
                        {
                            if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                            {
                                foreach (PunchCompetitor pc in split.PunchCompetitors)
                                {
                                    LowBridge(split, compToTruckType[pc], tlbc);
                                }
                            }
                            else
                            {
                                LowBridge(split, entryTruckType, tlbc);
                            }
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.TruckDeliveryControl != null)
                    {
                        if (!split.Invalid)
                        {
                            foreach (ComplexScoringConfig.TruckDeliveryControl tdc in split.CourseControl.ComplexScoringConfig.TruckDeliveryControl)
                            {
                                // In PerCard mode the first competitor whose cargo gives anything
                                // other than NotMatch decides the outcome, and the loop stops
                                // there. Competitors after it are not checked and add no notes.
                                MatchCargoStatus found = MatchCargoStatus.NotMatch;
                                if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                                {
                                    foreach (PunchCompetitor pc in split.PunchCompetitors)
                                    {
                                        MatchCargoStatus mcs = MatchCargo(split, tdc, compToTruckType[pc], compToCargos[pc], compToFuelStops[pc], compToRestStops[pc]);
                                        if (mcs != MatchCargoStatus.NotMatch)
                                        {
                                            found = mcs;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    found = MatchCargo(split, tdc, entryTruckType, entryCargos, entryFuelStops, entryRestStops);
                                }
                                switch (found)
                                {
                                    case MatchCargoStatus.Match:
                                        // A delivery control is credited at most once for the
                                        // whole result. A later matching punch only adds "Already
                                        // delivered". MatchWithProblem falls to the default case
                                        // and records nothing, because MatchCargo has already
                                        // added its notes.
                                        if (deliveriesComplete.ContainsKey(tdc))
                                        {
                                            split.AddNote("Already delivered");
                                        }
                                        else
                                        {
                                            ResultDetailTotal rdt = null;
                                            split.AddNote("Delivery complete");
                                            if (tdc.BonusPenaltyTimeOrPoints != null)
                                            {
                                                rdt = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, tdc.BonusPenaltyTimeOrPoints);
                                            }
                                            // The key is stored even when there is no bonus (a
                                            // null detail), so the delivery still counts toward
                                            // the range total and the "true" export column.
                                            deliveriesComplete.Add(tdc, rdt);
                                        }
                                        break;
                                    case MatchCargoStatus.NotMatch:
                                        // "Wrong" is noted only when the control has a single
                                        // delivery option. A control with several options would
                                        // otherwise add one such note for each option that does
                                        // not match.
                                        if (split.CourseControl.ComplexScoringConfig.TruckDeliveryControl.Length == 1)
                                        {
                                            split.AddNote("Wrong " + Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.GoodsName);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // Cargo is unloaded at every delivery control, whether or not the split
                        // was valid or anything matched. Unmatched goods are lost, while the stop
                        // counters are left as they were.
                        if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (PunchCompetitor pc in split.PunchCompetitors)
                            {
                                compToCargos[pc].Clear();
                            }
                        }
                        else
                        {
                            entryCargos.Clear();
                        }
                    }
                }
                /// <summary>
                /// A collision happens only when a truck is held and its name equals the bridge's
                /// TruckType. The note is always added, but a time penalty is added only when the
                /// bridge has a TimeControl.
                /// </summary>
                private void LowBridge(SplitWorking split, ComplexScoringConfig.TruckType truckType, ComplexScoringConfig.TruckLowBridgeControl lowBridge)
                {
                    if ((truckType != null) && (truckType.Name == lowBridge.TruckType))
                    {
                        split.AddNote("Bridge collision");
                        if (lowBridge.TimeControl != null)
                        {
                            lowBridgePensTotal.Add(timeControlComponent.ProcessPunch(split, split.CourseControl, lowBridge.TimeControl));
                        }
                    }
                }
                /// <summary>
                /// Finds the first cargo whose good equals GoodRequired and, when the control sets
                /// a Weight, whose weight is exactly equal. With a match and a Mileage, it needs
                /// mileage / FuelRequirement fuel stops and mileage / RestRequirement rest stops,
                /// using integer division. For example, mileage 250 with FuelRequirement 100 needs
                /// 2 fuel stops, and with RestRequirement 150 needs 1 rest stop. Each shortfall
                /// adds its own note and lowers the result to MatchWithProblem.
                /// </summary>
                private MatchCargoStatus MatchCargo(SplitWorking split, ComplexScoringConfig.TruckDeliveryControl deliveryControl, ComplexScoringConfig.TruckType truckType, List<Cargo> cargos, int fuelStops, int restStops)
                {
                    MatchCargoStatus found = MatchCargoStatus.NotMatch;
                    foreach (Cargo cargo in cargos)
                    {
                        if (cargo.Good != deliveryControl.GoodRequired)
                        {
                            continue;
                        }
                        if (deliveryControl.Weight != null)
                        {
                            if (cargo.Weight != (decimal)deliveryControl.Weight)
                            {
                                continue;
                            }
                        }
                        found = MatchCargoStatus.Match;
                        break;
                    }
                    if (found == MatchCargoStatus.Match)
                    {
                        if (deliveryControl.Mileage != null)
                        {
                            // Integer division drops the remainder. A mileage of 199 with a
                            // requirement of 100 needs only 1 stop, and a mileage below the
                            // requirement needs none.
                            int fuelRequired = (int)deliveryControl.Mileage / truckType.FuelRequirement;
                            int restRequired = (int)deliveryControl.Mileage / truckType.RestRequirement;
                            if (fuelStops < fuelRequired)
                            {
                                split.AddNote("Out of fuel");
                                found = MatchCargoStatus.MatchWithProblem;
                            }
                            if (restStops < restRequired)
                            {
                                split.AddNote("Too tired");
                                found = MatchCargoStatus.MatchWithProblem;
                            }
                        }
                    }
                    return found;
                }

                /// <summary>
                /// After the base adjustments, passes the number of completed deliveries to the
                /// configured bonus/penalty range. The reason reads "1 delivery complete" for one
                /// delivery, and "0 deliveries complete" or "3 deliveries complete" otherwise.
                /// </summary>
                public override void AfterAllPunches(CalculatedResult.GetSplitTotalDelegate getSplitTotal, CalculatedResult.CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);
                    if (Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.BonusPenaltyRange != null)
                    {
                        string reasonText = deliveriesComplete.Count.ToString() + " deliver";
                        if (deliveriesComplete.Count == 1)
                        {
                            reasonText += "y";
                        }
                        else
                        {
                            reasonText += "ies";
                        }
                        reasonText += " complete";
                        bonusPenaltyRangeComponent.AddRangeSplits(Result, createSplitForAdjustment, Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.BonusPenaltyRange, (decimal)deliveriesComplete.Count, reasonText);
                    }
                }

                /// <summary>
                /// True when any control on the course variant has a low bridge setup. The penalty
                /// column is then exported for every entry on the variant, including entries with
                /// no collisions, and their total is built from an empty list.
                /// </summary>
                bool LowBridgePensExist
                {
                    get
                    {
                        foreach (CourseControl cc in Result.CourseVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.TruckLowBridgeControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// After the base columns, adds the low bridge penalty total when the variant has
                /// bridges. Then, for each delivery setup on each variant control in control order,
                /// it adds a flag column and a bonus column.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, CalculatedResult.SplitTotal splitTotal)
                {
                    List<ExportColumn> columns = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    if (LowBridgePensExist)
                    {
                        columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, lowBridgePensTotal.ToArray()), "Low Bridge Penalties", false));
                    }

                    foreach (CourseControl cc in Result.CourseVariant.Controls)
                    {
                        if (cc.ComplexScoringConfig.TruckDeliveryControl != null)
                        {
                            foreach (ComplexScoringConfig.TruckDeliveryControl tdc in cc.ComplexScoringConfig.TruckDeliveryControl)
                            {
                                // The column name is the control's short name, then the weight
                                // with its unit if one is set, then the good. This keeps several
                                // delivery setups on one control apart.
                                string colName = Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(cc);
                                if (tdc.Weight != null)
                                {
                                    colName += " " + tdc.Weight.ToString() + Result.CourseVariant.Course.ComplexScoringConfig.TruckSettings.WeightUnit;
                                }
                                colName += " " + tdc.GoodRequired;
                                // The flag is the text "true" when the delivery was credited and
                                // empty otherwise. The bonus column gets a null detail when it was
                                // not delivered, and also when the delivery had no bonus.
                                columns.Add(new ExportColumnString(entry, (deliveriesComplete.ContainsKey(tdc)) ? "true" : string.Empty, colName));
                                columns.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, (deliveriesComplete.ContainsKey(tdc)) ? deliveriesComplete[tdc] : null, colName + " Bonus", false));
                            }
                        }
                    }
                    return columns.ToArray();
                }

                /// <summary>
                /// NotMatch is the first member and so the default. It is also the only status that
                /// lets the per-competitor loop in ProcessPunch try the next competitor.
                /// </summary>
                enum MatchCargoStatus
                {
                    NotMatch,
                    MatchWithProblem,
                    Match
                }
            }

            partial class SnakesAndLaddersResultProcessor : CalculatedResult.ResultProcessorBase
            {
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent;
                private DicePointResultComponent dicePointComponent;

                private int currentBoard;
                private int currentSquare;
                private List<int> squaresVisited;

                private bool missNextTurn;

                private List<ResultDetailBase> landSquareBonusPens;
                private ResultDetailTotal finalSquareBonus;

                public SnakesAndLaddersResultProcessor(CalculatedResult.SplitWorking.ResultWorking result) : base(result) { }
                /// <summary>
                /// Applies only when the course has a SnakesAndLaddersSettings array and that array
                /// has at least one entry.
                /// </summary>
                public override bool ProcessorApplies { get { return ((Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings != null) && (Result.CourseVariant.Course.ComplexScoringConfig.SnakesAndLaddersSettings.Length > 0)); } }
            }
        }
    }
}
