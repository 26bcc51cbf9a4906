/*
 * Three scoring processors for a complex-scoring course, each driven by its own section of the
 * course's ComplexScoringConfig. The water processor simulates reservoir levels minute by minute
 * from inflow, pump and outflow schedules and scores the level at each monitoring point. The food
 * processor tracks supplies picked up at supplier controls and delivered to restaurants, then
 * settles customer consumption and expiry at the end of each period. The knight processor keeps a
 * rolling set of knights and the provision points visited, and turns each city visit into people
 * saved and bonus minutes. Punches advance each processor's per-entry state, AfterAllPunches
 * settles any pending monitoring, and ExportColumns reads back what was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
		private static partial class ResultProcessorContainer
        {
			partial class WaterLevelResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Records the level and range bonus for every monitoring point of every reservoir
                /// that falls at or before checkAt and has not been recorded yet, continuing the
                /// simulation from the last recorded point so that repeated calls never redo
                /// minutes.
                /// </summary>
                void CheckMonitoring(TimeSpan checkAt)
                {
                    foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in this.Result.course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
                    {
                        // The loop below leaves doneTo and atm at the last entry enumerated from
                        // reservoirMonitoring, which resumes the simulation from that minute and
                        // level; with no entries yet it starts at minute 0 with level 0.
                        int doneTo = 0;
                        int atm = 0;
                        foreach (int minsDone in reservoirMonitoring[reservoir.Number].Keys)
                        {
                            doneTo = minsDone;
                            atm = reservoirMonitoring[reservoir.Number][minsDone];
                        }

                        foreach (ComplexScoringConfig.WaterLevelSettingsReservoirWaterLevelMonitoringPoint monitoringPoint in reservoir.WaterLevelMonitoringPoint)
                        {
                            // Points are visited in configured order and doneTo moves forward
                            // after each one, so a point whose minute is not above the last
                            // recorded minute is skipped; the points therefore need to be listed
                            // in ascending minute order.
                            if (monitoringPoint.Minutes <= checkAt.TotalMinutes && monitoringPoint.Minutes > doneTo)
                            {
                                // Applies the change for each minute from doneTo up to one before
                                // the point, so the level recorded at a point is the level after
                                // minute Minutes-1; with doneTo 0 and a point at 3, minutes 0, 1
                                // and 2 are applied.
                                for (int min = doneTo;  min < monitoringPoint.Minutes; min++)
                                {
                                    atm = ChangeLevel(reservoir, min, atm);
                                }

                                // The bonus lines and the level are both keyed by the point's
                                // minute, and ExportColumns later looks up each point by that key.
                                bonuses[reservoir.Number].Add(monitoringPoint.Minutes, bonusPenaltyRangeResultComponent.AddRangeResultLines(Result, reservoir.BonusPenaltyRange, atm, reservoir.Name));
                                reservoirMonitoring[reservoir.Number].Add(monitoringPoint.Minutes, atm);
                                doneTo = monitoringPoint.Minutes;
                            }
                        }
                    }
                }

                /// <summary>
                /// Advances a reservoir by one minute: adds that minute's inflow, subtracts the
                /// current outflow only while the pump is on, then clamps to the range 0 to the
                /// reservoir's flood level. With a previous level of 10, inflow 5 and pump on at
                /// outflow 8, the result is 7; with a previous level of 2, no inflow and outflow 8,
                /// the result -6 is raised to 0.
                /// </summary>
                private int ChangeLevel(ComplexScoringConfig.WaterLevelSettingsReservoir reservoir, int mins, int previousLevel)
                {
                    int newAt = previousLevel;

                    newAt += FlowRateIn(reservoir, mins);

                    if (PumpOn(reservoir.Number, mins))
                    {
                        newAt -= FlowRateOut(reservoir.Number, mins);
                    }

                    // Clamping here means water pumped beyond empty and water above the flood
                    // level are both lost rather than carried into later minutes.
                    if (newAt < 0)
                    {
                        newAt = 0;
                    }
                    if (newAt > floodLevels[reservoir.Number])
                    {
                        newAt = floodLevels[reservoir.Number];
                    }

                    return newAt;
                }

                /// <summary>
                /// Sums IncreaseWater over every inflow entry whose minute equals mins exactly, so
                /// several entries at the same minute add together and minutes without an entry
                /// give 0.
                /// </summary>
                private int FlowRateIn(ComplexScoringConfig.WaterLevelSettingsReservoir reservoir, int mins)
                {
                    int ans = 0;

                    foreach (ComplexScoringConfig.WaterLevelSettingsReservoirWaterInflowValue wirir in reservoir.WaterInflowValue)
                    {
                        if (wirir.Minutes == mins)
                        {
                            ans += wirir.IncreaseWater;
                        }
                    }

                    return ans;
                }

                /// <summary>
                /// Outflow is held as a series of changes: this totals every change keyed at or
                /// before mins and stops at the first later key, so the keys must enumerate in
                /// ascending order. After each change the running total is raised to the
                /// reservoir's minimum flow rate; with changes 0:+5, 10:-3 and 20:-4 and a minimum
                /// of 2, minute 25 gives 5, then 2, then -2 raised to 2.
                /// </summary>
                private int FlowRateOut(int reservoirNumber, int mins)
                {
                    int ans = 0;

                    foreach(int minKey in changesInFlow[reservoirNumber].Keys)
                    {
                        if (minKey > mins)
                        {
                            break;
                        }

                        ans += changesInFlow[reservoirNumber][minKey];
                        // Because the floor is applied after every step, a large negative change
                        // cannot drive later totals below the minimum; it only sets the total to
                        // the minimum before the next change is added.
                        if (ans < minFlowRates[reservoirNumber])
                        {
                            ans = minFlowRates[reservoirNumber];
                        }

                    }

                    return ans;
                }

                /// <summary>
                /// Returns the state of the last pump entry keyed at or before mins, relying on the
                /// keys being enumerated in ascending order; before the first entry the pump counts
                /// as off.
                /// </summary>
                private bool PumpOn(int reservoirNumber, int mins)
                {
                    bool ans = false;

                    foreach (int minKey in pumpOns[reservoirNumber].Keys)
                    {
                        if (minKey > mins)
                        {
                            break;
                        }
                        ans = pumpOns[reservoirNumber][minKey];                        
                    }

                    return ans;
                }

                /// <summary>
                /// Passing TimeSpan.MaxValue makes every monitoring point qualify, so all levels
                /// and bonuses not yet recorded are filled in once punches end.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    CheckMonitoring(TimeSpan.MaxValue);
                }

                /// <summary>
                /// Adds a level column and a bonus column for each monitoring point of each
                /// reservoir; the dictionary lookups expect CheckMonitoring to have recorded every
                /// point, otherwise they throw KeyNotFoundException.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ans = new List<ExportColumn>(base.ExportColumns);

                        foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in this.Result.course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
                        {
                            foreach (ComplexScoringConfig.WaterLevelSettingsReservoirWaterLevelMonitoringPoint monitoringPoint in reservoir.WaterLevelMonitoringPoint)
                            {
                                ans.Add(new ExportColumnInt(Result.entryConcrete, reservoirMonitoring[reservoir.Number][monitoringPoint.Minutes], reservoir.Name + " Level at " + monitoringPoint.Minutes.ToString()));
                                ans.Add(new ComplexScoringResult.ExportColumnResultDetail(Result.course, Result.entryConcrete, bonuses[reservoir.Number][monitoringPoint.Minutes], reservoir.Name + " Bonus at " + monitoringPoint.Minutes.ToString(), false));
                            }
                        }

                        return ans.ToArray();
                    }
                }

                /// <summary>
                /// Builds a minute-by-minute table for testing, with a minute column followed by
                /// five columns per reservoir: a blank separator, pump state, outflow, inflow and
                /// level. The levels are simulated afresh from 0 here and do not read the stored
                /// monitoring results.
                /// </summary>
                public override CSV TestingDataDump()
                {
                    CSV csv = new CSV(1 + 5 * Result.course.ComplexScoringConfig.WaterLevelSettings.Reservoir.Length);

                    List<string> title = new List<string>();
                    title.Add("Minute");

                    foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
                    {
                        title.AddRange(new string[] { string.Empty, "Pump", "Flow Out", "Flow In", "Level " + reservoir.Number.ToString() });
                    }
                    csv.Titles = title.ToArray();

                    // maxTime is the latest minute recorded at any reservoir, so the table stops
                    // where the recorded monitoring stopped.
                    int maxTime = 0;
                    Dictionary<int, int> atms = new Dictionary<int, int>();
                    foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
                    {
                        atms.Add(reservoir.Number, 0);
                        foreach (int minKey in reservoirMonitoring[reservoir.Number].Keys)
                        {
                            maxTime = Math.Max(maxTime, minKey);
                        }
                    }

                    // Each row shows the level after that minute's change, so the row for minute
                    // M-1 matches the level CheckMonitoring stored for a point at minute M.
                    for (int min = 0; min < maxTime; min++)
                    {
                        List<string> data = new List<string>();
                        data.Add(min.ToString());

                        foreach (ComplexScoringConfig.WaterLevelSettingsReservoir reservoir in Result.course.ComplexScoringConfig.WaterLevelSettings.Reservoir)
                        {
                            atms[reservoir.Number] = ChangeLevel(reservoir, min, atms[reservoir.Number]);
                            data.Add(string.Empty);
                            data.Add(PumpOn(reservoir.Number, min) ? "ON" : "OFF");
                            data.Add(FlowRateOut(reservoir.Number, min).ToString());
                            data.Add(FlowRateIn(reservoir, min).ToString());
                            data.Add(atms[reservoir.Number].ToString());
                        }

                        csv.AddLine(data.ToArray());
                    }

                    return csv;
                }
            }

            /// <summary>
            /// Scores a food supply game in which entries carry food from supplier controls to
            /// restaurants, and each configured period consumes food, discards stock over the cap
            /// and expires old bundles. Periods are settled lazily, whenever a punch time or the
            /// end of punches passes a period's end.
            /// </summary>
            class FoodLevelResultProcessor : ResultProcessorBaseNew
            {
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                
                /// <summary>
                /// Index of the next period to settle; it also serves as the current period when
                /// bundles are collected and when expiry is judged.
                /// </summary>
                private int periodNumber;
                private List<int> restaurantsClosed;
                private Dictionary<int, ComplexScoringConfig.FoodLevelSettingsRestaurant> restaurantLookup;
                /// <summary>
                /// Stock held by each restaurant, in the order it arrived; consumption draws from
                /// earlier bundles first, starting with the opening stock.
                /// </summary>
                private Dictionary<int, List<SuppliesBundle>> restaurantSupplies;
                private Dictionary<string, ComplexScoringConfig.FoodLevelSettingsFood> foodTypeLookup;
                /// <summary>
                /// Bundles collected at supplier controls and not yet delivered to a restaurant
                /// serving their food type.
                /// </summary>
                private List<SuppliesBundle> currentlyBeingCarried;
                /// <summary>
                /// Period of the most recent valid visit to each supplier control, used to refuse a
                /// revisit before it has restocked.
                /// </summary>
                private Dictionary<CourseControl, int> supplierPointsLastPeriodVisited;
                /// <summary>
                /// One MonitorResult per settled period for each restaurant, stopping once the
                /// restaurant closes.
                /// </summary>
                private Dictionary<int, List<MonitorResult>> monitorResults;
                
                public FoodLevelResultProcessor(ComplexScoringResult result) : base(result)
                {
                }
                
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.FoodLevelSettings != null;
                    }
                }

                /// <summary>
                /// Resets all per-entry state, gives each restaurant its opening stock and an
                /// opening balance line, and indexes food types by name; a repeated restaurant
                /// number or food type makes Dictionary.Add throw.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    periodNumber = 0;
                    restaurantsClosed = new List<int>();
                    restaurantLookup = new Dictionary<int, ComplexScoringConfig.FoodLevelSettingsRestaurant>();
                    restaurantSupplies = new Dictionary<int, List<SuppliesBundle>>();
                    foodTypeLookup = new Dictionary<string, ComplexScoringConfig.FoodLevelSettingsFood>();
                    currentlyBeingCarried = new List<SuppliesBundle>();
                    supplierPointsLastPeriodVisited = new Dictionary<CourseControl, int>();
                    monitorResults = new Dictionary<int, List<MonitorResult>>();

                    foreach (ComplexScoringConfig.FoodLevelSettingsRestaurant restaurant in this.Result.course.ComplexScoringConfig.FoodLevelSettings.Restaurant)
                    {
                        restaurantLookup.Add(restaurant.Number, restaurant);
                        restaurantSupplies.Add(restaurant.Number, new List<SuppliesBundle>());
                        // Opening stock is tagged with period int.MaxValue, so the expiry test in
                        // QuantityLeft can never be true for it and it never expires.
                        restaurantSupplies[restaurant.Number].Add(new SuppliesBundle(this, restaurant.Food, restaurant.Opening, int.MaxValue));

                        monitorResults.Add(restaurant.Number, new List<MonitorResult>());

                        ResultLine line = new ResultLine(this.Result, null, false);

                        line.DescriptionForNoPunch = restaurant.Name;
                        
                        line.AddNote("Opening Balance " + restaurant.Opening.ToString());

                        this.Result.AddLine(line);
                    }

                    foreach (ComplexScoringConfig.FoodLevelSettingsFood food in Result.course.ComplexScoringConfig.FoodLevelSettings.Food)
                    {
                        foodTypeLookup.Add(food.Type, food);
                    }
                }

                /// <summary>
                /// Settles every period that ended before this punch first, so a restaurant closed
                /// in that settling already rejects the punch. A punch is invalid at a closed
                /// restaurant, or at a supplier visited too recently; both reasons can be noted on
                /// the same line.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    if (punch.AnyNonNullPunchTimes)
                    {
                        // This call changes state: periods are settled here, not only in
                        // AfterAllPunches, so the period number used by ProcessPunch reflects the
                        // punch's earliest time.
                        CheckMonitoring(MinPunchTime(punch, false).Value);
                    }
                    bool ans = false;

                    if (punch.Control.ComplexScoringConfig.FoodLevelRestaurantControl != null && restaurantsClosed.Contains(punch.Control.ComplexScoringConfig.FoodLevelRestaurantControl.Number))
                    {
                        line.AddNote("Closed");
                        ans = true;
                    }

                    if (punch.Control.ComplexScoringConfig.FoodLevelSupplierControl != null)
                    {
                        // int.MinValue as the default keeps the test below false for a supplier
                        // never visited, so the first visit is always allowed.
                        int visitedAt = int.MinValue;

                        if (supplierPointsLastPeriodVisited.ContainsKey(punch.Control))
                        {
                            visitedAt = supplierPointsLastPeriodVisited[punch.Control];
                        }

                        // With a no-revisit count of 2 and a last visit in period 1, visits in
                        // periods 1 to 3 are refused and the supplier is usable again from period
                        // 4.
                        if (periodNumber <= visitedAt + Result.course.ComplexScoringConfig.FoodLevelSettings.NoRevisitSupplierForNumberPeriods)
                        {
                            line.AddNote("Not restocked");
                            ans = true;
                        }
                    }

                    return ans;
                }

                /// <summary>
                /// Does nothing for an invalid punch. A restaurant delivery is handled before a
                /// supplier pickup, so food collected at a control that is both kinds is carried
                /// away rather than delivered there.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.FoodLevelRestaurantControl != null)
                        {
                            int delivered = 0;
                            int allowed = 0;

                            // Iterates over a copy because matching bundles are removed from
                            // currentlyBeingCarried inside the loop.
                            foreach (SuppliesBundle suppliesBundle in currentlyBeingCarried.ToArray())
                            {
                                if (suppliesBundle.FoodType == restaurantLookup[punch.Control.ComplexScoringConfig.FoodLevelRestaurantControl.Number].Food)
                                {
                                    restaurantSupplies[punch.Control.ComplexScoringConfig.FoodLevelRestaurantControl.Number].Add(suppliesBundle);
                                    delivered += suppliesBundle.OriginalQuantity;
                                    // delivered counts the bundles' original quantities while
                                    // allowed counts what is still usable in the current period,
                                    // so expired bundles are still moved to the restaurant but add
                                    // nothing; their difference is reported as expired.
                                    allowed += suppliesBundle.QuantityLeft(periodNumber);                                    
                                    currentlyBeingCarried.Remove(suppliesBundle);
                                }
                            }

                            line.AddNote("Delivered " + allowed.ToString());

                            if (allowed != delivered)
                            {
                                line.AddNote("Expired " + (delivered - allowed).ToString());
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.FoodLevelSupplierControl != null)
                        {
                            // The new bundle carries the supplier's Change as its quantity and the
                            // current period as its collection period, which later decides when it
                            // expires.
                            currentlyBeingCarried.Add(new SuppliesBundle(this, punch.Control.ComplexScoringConfig.FoodLevelSupplierControl.Type, punch.Control.ComplexScoringConfig.FoodLevelSupplierControl.Change, periodNumber));

                            if (!supplierPointsLastPeriodVisited.ContainsKey(punch.Control))
                            {
                                supplierPointsLastPeriodVisited.Add(punch.Control, periodNumber);
                            }
                            else
                            {
                                supplierPointsLastPeriodVisited[punch.Control] = periodNumber;
                            }
                        }
                    }
                }

                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    CheckMonitoring(TimeSpan.MaxValue);
                }

                /// <summary>
                /// Settles periods one at a time while another period remains and checkAt is
                /// strictly past its ElapsedAtEnd, so a single late punch can settle several
                /// periods. Each settled period consumes food at every open restaurant, caps stock,
                /// records a result line with bonuses, and may close the restaurant.
                /// </summary>
                private void CheckMonitoring(TimeSpan checkAt)
                {
                    bool someoneProcessed;

                    do
                    {
                        someoneProcessed = false;

                        if (Result.course.ComplexScoringConfig.FoodLevelSettings.Period.Length > periodNumber && checkAt > Result.course.ComplexScoringConfig.FoodLevelSettings.Period[periodNumber].ElapsedAtEnd)
                        {
                            foreach (ComplexScoringConfig.FoodLevelSettingsRestaurant restaurant in Result.course.ComplexScoringConfig.FoodLevelSettings.Restaurant)
                            {
                                if (!restaurantsClosed.Contains(restaurant.Number))
                                {
                                    // customers holds demand still unmet and falls as each bundle
                                    // is drawn down.
                                    int customers = restaurant.Period[periodNumber].FoodConsumption;
                                    int atBeforeConsumption = 0;

                                    int ans = 0;

                                    // For each bundle in arrival order: take what it has left this
                                    // period, consume up to the remaining demand, and add the
                                    // leftover to the running balance.
                                    foreach (SuppliesBundle supplies in restaurantSupplies[restaurant.Number])
                                    {
                                        int stillLeft = supplies.QuantityLeft(periodNumber);
                                        atBeforeConsumption += stillLeft;
                                        int consumed = Math.Min(stillLeft, customers);
                                        supplies.UseFood(consumed);
                                        customers -= consumed;
                                        atBeforeConsumption -= consumed;

                                        // Stock over MaxFood is discarded from the current bundle;
                                        // earlier bundles already kept the running total within
                                        // the cap, so the excess never exceeds what this bundle
                                        // has left. With bundles of 10 and 8, demand 6 and MaxFood
                                        // 10, the first leaves 4, the second brings the total to
                                        // 12, and 2 are discarded to give 10.
                                        if (atBeforeConsumption > restaurant.MaxFood)
                                        {
                                            int getRidOf = atBeforeConsumption - restaurant.MaxFood;
                                            supplies.UseFood(getRidOf);
                                            atBeforeConsumption -= getRidOf;
                                        }

                                        // A bundle's share is non-zero only in the period it
                                        // crosses its expiry, when its remaining quantity drops to
                                        // 0 for the next period, so ans totals the stock about to
                                        // expire.
                                        ans += supplies.QuantityLeft(periodNumber) - supplies.QuantityLeft(periodNumber + 1);
                                    }

                                    // Unmet demand makes the balance negative: opening stock of 10
                                    // against 15 customers leaves a balance of -5, which the
                                    // ranges and the closing rule below then see.
                                    atBeforeConsumption -= customers;

                                    ResultLine line = new ResultLine(this.Result, null, false);
                                    line.DescriptionForNoPunch = restaurant.Name + " Period " + (periodNumber + 1).ToString();
                                    line.AddNote("Customers " + restaurant.Period[periodNumber].FoodConsumption.ToString()); 
                                    line.AddNote("Balance " + atBeforeConsumption.ToString());
                                    
                                    List<ResultDetailTotal> bonusPenalties = new List<ResultDetailTotal>();

                                    bonusPenalties.Add(bonusPenaltyRangeResultComponent.AddRangeResultToCurrentLine(this.Result, line, restaurant.BonusPenaltyRange, (decimal)atBeforeConsumption));
                                    
                                    string status = null;

                                    // status takes the description of the first configured range
                                    // the balance achieves and stays null when none matches.
                                    foreach (ComplexScoringConfig.BonusPenaltyRange bonusPenaltyRange in restaurant.BonusPenaltyRange)
                                    {
                                        if (bonusPenaltyRangeResultComponent.RangeAchieved(bonusPenaltyRange, atBeforeConsumption))
                                        {
                                            status = bonusPenaltyRange.Description;
                                            break;
                                        }
                                    }

                                    // A negative balance closes the restaurant for good only when
                                    // PermanentCloseWhenOutOfStock is set; otherwise a negative
                                    // balance still earns the period's StillOpenAtEnd bonus or
                                    // penalty when one is configured.
                                    if (atBeforeConsumption < 0 && Result.course.ComplexScoringConfig.FoodLevelSettings.PermanentCloseWhenOutOfStock)
                                    {
                                        restaurantsClosed.Add(restaurant.Number);
                                        line.AddNote("Closed");
                                    }
                                    else if (Result.course.ComplexScoringConfig.FoodLevelSettings.Period[periodNumber].StillOpenAtEnd != null)
                                    {
                                        bonusPenalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, null, Result.course.ComplexScoringConfig.FoodLevelSettings.Period[periodNumber].StillOpenAtEnd.BonusPenaltyTimeOrPoints, null));
                                    }

                                    line.AddNote("Expiring " + ans.ToString());

                                    Result.AddLine(line);

                                    monitorResults[restaurant.Number].Add(new MonitorResult(atBeforeConsumption, status, new ResultDetailTotal(Result, bonusPenalties.ToArray())));
                                }
                            }

                            // The period advances even when every restaurant is closed, and
                            // setting someoneProcessed repeats the check for the next period.
                            periodNumber++;
                            someoneProcessed = true;
                        } 
                    } while (someoneProcessed);
                }

                /// <summary>
                /// Adds level, status and bonus columns for every restaurant and every configured
                /// period; periods not settled, or reached after the restaurant closed, export an
                /// empty level and status and a null bonus.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ans = new List<ExportColumn>(base.ExportColumns);

                        foreach (ComplexScoringConfig.FoodLevelSettingsRestaurant restaurant in Result.course.ComplexScoringConfig.FoodLevelSettings.Restaurant)
                        {
                            for (int period = 0; period < Result.course.ComplexScoringConfig.FoodLevelSettings.Period.Length; period++)
                            {
                                string level = string.Empty;
                                string status = string.Empty;
                                ResultDetailBase bonus = null;

                                // monitorResults entries are added one per period from period 0
                                // without gaps, so the list index equals the period index.
                                if (period < monitorResults[restaurant.Number].Count)
                                {
                                    level = monitorResults[restaurant.Number][period].Level.ToString();
                                    status = monitorResults[restaurant.Number][period].Status;
                                    bonus = monitorResults[restaurant.Number][period].Bonus;
                                }

                                string columnCounter = restaurant.Name + " " + (period + 1).ToString();

                                ans.Add(new ExportColumnString(Result.entryConcrete, level, "Level " + columnCounter));
                                ans.Add(new ExportColumnString(Result.entryConcrete, status, "Status " + columnCounter));
                                ans.Add(new ComplexScoringResult.ExportColumnResultDetail(Result.course, Result.entryConcrete, bonus, "Bonus " + columnCounter, false));
                            }                            
                        }

                        return ans.ToArray();
                    }
                }

                /// <summary>
                /// A quantity of one food type with its collection period and the amount used from
                /// it. It keeps the processor to look up that food type's expiry, and it fails with
                /// KeyNotFoundException if the type is not among the configured foods.
                /// </summary>
                class SuppliesBundle
                {
                    private FoodLevelResultProcessor processor;
                    private string foodType;
                    private int originalQuantity;
                    private int periodCollectedIn;
                    private int quantityUsed;

                    public SuppliesBundle(FoodLevelResultProcessor processor, string foodType, int quantity, int periodCollectedIn)
                    {
                        this.processor = processor;
                        this.foodType = foodType;
                        this.originalQuantity = quantity;
                        this.periodCollectedIn = periodCollectedIn;
                    }
                    public string FoodType
                    {
                        get
                        {
                            return foodType;
                        }
                    }

                    public int OriginalQuantity
                    {
                        get
                        {
                            return originalQuantity;
                        }
                    }

                    /// <summary>
                    /// Adds to the amount used without bounds checks; callers keep it within what
                    /// QuantityLeft reports.
                    /// </summary>
                    public void UseFood(int quantity)
                    {
                        quantityUsed += quantity;
                    }

                    /// <summary>
                    /// Remaining quantity as seen in the given period, or 0 once the period is more
                    /// than the expiry count past collection; a bundle collected in period 2 with
                    /// an expiry of 3 has stock through period 5 and none from period 6.
                    /// </summary>
                    public int QuantityLeft(int periodNumber)
                    {
                        if (periodNumber - processor.foodTypeLookup[foodType].NumberPeriodsToExpiry > periodCollectedIn)
                        {
                            return 0;
                        }
                        return originalQuantity - quantityUsed;
                    }
                }

                /// <summary>
                /// Holds one restaurant's settled balance, matched range description and combined
                /// bonus for one period, read back by ExportColumns.
                /// </summary>
                class MonitorResult
                {
                    private int level;
                    private string status;
                    private ResultDetailTotal bonus;

                    public MonitorResult(int level, string status, ResultDetailTotal bonus)
                    {
                        this.level = level;
                        this.status = status;
                        this.bonus = bonus;
                    }

                    public int Level
                    {
                        get { return level; }
                    }

                    public string Status
                    {
                        get { return status; }
                    }

                    public ResultDetailTotal Bonus
                    {
                        get { return bonus; }
                    }
                }
            }

            partial class KnightResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Used by GetDeaths to test whether a punch time falls inside a city's deaths
                /// band.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;

                /// <summary>
                /// Knights currently held, oldest first; its size never goes above NumberKnights
                /// because the oldest is dropped to make room.
                /// </summary>
                private List<Knight> currentKnights;
                /// <summary>
                /// Numbers of provision points visited since the last city point, cleared after
                /// each city.
                /// </summary>
                private List<int> provisionPointsVisited;
                /// <summary>
                /// These four maps hold the last valid result for each city by name and feed the
                /// export columns.
                /// </summary>
                private Dictionary<string, int> cityPointKnightPercentages;
                private Dictionary<string, int> cityPointEffectivenessPercentages;
                private Dictionary<string, int> cityPointPeopleSaved;
                private Dictionary<string, TimeSpan> cityPointBonuses;

                public KnightResultProcessor(ComplexScoringResult result) : base(result)
                {
                }
                
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.KnightSettings != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();
                    currentKnights = new List<Knight>();
                    provisionPointsVisited = new List<int>();
                    cityPointKnightPercentages = new Dictionary<string, int>();
                    cityPointEffectivenessPercentages = new Dictionary<string, int>();
                    cityPointPeopleSaved = new Dictionary<string, int>();
                    cityPointBonuses = new Dictionary<string, TimeSpan>();
                }

                /// <summary>
                /// Returns the first deaths entry whose open band contains the latest punch time,
                /// passed as both times to IsOpen; returns null when the punch has no times or no
                /// band matches.
                /// </summary>
                private ComplexScoringConfig.KnightCityPointDeaths GetDeaths(TeamPunch punch)
                {
                    if (punch.AnyNonNullPunchTimes)
                    {
                        foreach (ComplexScoringConfig.KnightCityPointDeaths deaths in punch.Control.ComplexScoringConfig.KnightCityPoint.Deaths)
                        {
                            if (openBandResultComponent.IsOpen(deaths.OpenBand, MaxPunchTime(punch, false).Value, MaxPunchTime(punch, false).Value))
                            {
                                return deaths;
                            }
                        }
                    }

                    return null; 
                }

                /// <summary>
                /// A city punch is invalid unless exactly NumberKnights are held and its time falls
                /// in one of the city's deaths bands; both reasons can be noted together.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool ans = false;
                    if (punch.Control.ComplexScoringConfig.KnightCityPoint != null)
                    {
                        if (currentKnights.Count != Result.course.ComplexScoringConfig.KnightSettings.NumberKnights)
                        {
                            line.AddNote("Not got " + Result.course.ComplexScoringConfig.KnightSettings.NumberKnights.ToString() + " " + Result.course.ComplexScoringConfig.KnightSettings.KnightWord);
                            ans = true;
                        }

                        if (GetDeaths(punch) == null)
                        {
                            line.AddNote("Too early or late");
                            ans = true;
                        }
                    }

                    return ans;
                }

                /// <summary>
                /// Skips invalid punches. A control may carry provision, knight and city settings
                /// together, and they are applied in that order, so knights and provisions gained
                /// at a control count towards a city scored at the same control.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.KnightProvisionPoint != null)
                        {
                            // A repeated provision point is noted but not counted again, so it
                            // cannot raise the effectiveness band.
                            if (provisionPointsVisited.Contains(punch.Control.ComplexScoringConfig.KnightProvisionPoint.Number))
                            {
                                line.AddNote("Already visited");
                            }
                            else
                            {
                                provisionPointsVisited.Add(punch.Control.ComplexScoringConfig.KnightProvisionPoint.Number);
                            }
                        }


                        if (punch.Control.ComplexScoringConfig.KnightPoint != null)
                        {
                            if (!punch.Control.ComplexScoringConfig.KnightPoint.IsTrainingPoint)
                            {
                                bool alreadyGot = false;

                                foreach (Knight knight in currentKnights)
                                {
                                    if (knight.KnightName == punch.Control.ComplexScoringConfig.KnightPoint.KnightName)
                                    {
                                        alreadyGot = true;
                                        break;
                                    }
                                }

                                if (alreadyGot)
                                {
                                    line.AddNote("Already got " + punch.Control.ComplexScoringConfig.KnightPoint.KnightName);
                                }
                                else
                                {
                                    // Drops the oldest knights until there is room; holding A and
                                    // B with a limit of 2, gaining C leaves B and C.
                                    while (currentKnights.Count >= Result.course.ComplexScoringConfig.KnightSettings.NumberKnights)
                                    {
                                        currentKnights.RemoveAt(0);
                                    }

                                    currentKnights.Add(new Knight(punch.Control.ComplexScoringConfig.KnightPoint));
                                }
                            }
                            else
                            {
                                // A training point only acts on a knight already held with the
                                // same name; otherwise it is just noted.
                                bool found = false;

                                foreach(Knight knight in currentKnights)
                                {
                                    if (knight.KnightName == punch.Control.ComplexScoringConfig.KnightPoint.KnightName)
                                    {
                                        found = true;
                                        knight.VisistTrainingPoint(line, punch.Control);
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    line.AddNote("Not got " + punch.Control.ComplexScoringConfig.KnightPoint.KnightName);
                                }
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.KnightCityPoint != null)
                        {
                            // deaths is used below without a null check; it is null only for a
                            // punch IsInvalid reports as invalid for being too early or late.
                            ComplexScoringConfig.KnightCityPointDeaths deaths = GetDeaths(punch);

                            int knightsPercent = 0;

                            foreach (Knight knight in currentKnights)
                            {
                                // Each held knight contributes its skill for this city's type, so
                                // the total can exceed 100 percent.
                                knightsPercent += knight.GetSkillLevel(punch.Control.ComplexScoringConfig.KnightCityPoint.Type);
                            }

                            line.AddNote(Result.course.ComplexScoringConfig.KnightSettings.KnightWord + " " + knightsPercent.ToString() + "%");

                            int effectivenessPercent = 0;

                            foreach(ComplexScoringConfig.KnightSettingsKnightEffectiveness effectiveness in Result.course.ComplexScoringConfig.KnightSettings.KnightEffectiveness)
                            {
                                // Takes the first effectiveness band whose provision range
                                // includes the number of provision points visited since the last
                                // city; with no matching band the effectiveness is 0.
                                if (effectiveness.ProvisionsFrom <= provisionPointsVisited.Count && effectiveness.ProvisionsTo >= provisionPointsVisited.Count)
                                {
                                    effectivenessPercent = effectiveness.EffectivenessPercent;
                                    break;
                                }
                            }

                            line.AddNote("Effectiveness " + effectivenessPercent.ToString() + "%");

                            int theBattlePercent = 100 - deaths.PercentLost;

                            // The product is computed in float and floored; a population of 1000
                            // with 80 percent effectiveness, 120 percent knights and 25 percent
                            // lost gives 1000 × 0.8 × 1.2 × 0.75 = 720 saved.
                            int numberSaved = (int)Math.Floor(punch.Control.ComplexScoringConfig.KnightCityPoint.InitialPopulation * (effectivenessPercent / 100f) * (knightsPercent / 100f) * (theBattlePercent / 100f));

                            line.AddNote("Saved " + numberSaved.ToString());

                            // Integer division drops any remainder, so 720 saved at 50 people per
                            // minute gives 14 bonus minutes; PeopleSavedPerBonusMinute must be
                            // non-zero or this throws DivideByZeroException.
                            int minutesSaved = numberSaved / Result.course.ComplexScoringConfig.KnightSettings.PeopleSavedPerBonusMinute;

                            TimeSpan bonusTime = TimeSpan.FromMinutes(minutesSaved);

                            new ResultDetail(this.Result, line).AddBonusTime(bonusTime);

                            // Keyed by city name. A second valid visit to the same city replaces
                            // the values stored for it.
                            cityPointKnightPercentages[punch.Control.ComplexScoringConfig.KnightCityPoint.Name] = knightsPercent;
                            cityPointEffectivenessPercentages[punch.Control.ComplexScoringConfig.KnightCityPoint.Name] = effectivenessPercent;
                            cityPointPeopleSaved[punch.Control.ComplexScoringConfig.KnightCityPoint.Name] = numberSaved;
                            cityPointBonuses[punch.Control.ComplexScoringConfig.KnightCityPoint.Name] = bonusTime;

                            // Resetting provisions and training points makes each city use only
                            // what was gathered after the previous city; the knights themselves
                            // are kept.
                            provisionPointsVisited.Clear();
                            foreach (Knight knight in currentKnights)
                            {
                                knight.ClearTrainingPoints();
                            }
                        }
                    }
                }

                /// <summary>
                /// Adds four columns per city control of the single course variant: knights
                /// percent, effectiveness, people saved and bonus time, each null when that city
                /// has no valid visit.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> ans = new List<ExportColumn>(base.ExportColumns);
                        foreach(CourseControl cc in Result.course.OnlyVariant.Controls)
                        {
                            if (cc.ComplexScoringConfig.KnightCityPoint != null)
                            {
                                ans.Add(new ExportColumnInt(Result.entryConcrete, cityPointKnightPercentages.ContainsKey(cc.ComplexScoringConfig.KnightCityPoint.Name) ? (int?)cityPointKnightPercentages[cc.ComplexScoringConfig.KnightCityPoint.Name] : null, cc.ComplexScoringConfig.KnightCityPoint.Name + " Knights"));
                                ans.Add(new ExportColumnInt(Result.entryConcrete, cityPointEffectivenessPercentages.ContainsKey(cc.ComplexScoringConfig.KnightCityPoint.Name) ? (int?)cityPointEffectivenessPercentages[cc.ComplexScoringConfig.KnightCityPoint.Name] : null, cc.ComplexScoringConfig.KnightCityPoint.Name + " Effectiveness"));
                                ans.Add(new ExportColumnInt(Result.entryConcrete, cityPointPeopleSaved.ContainsKey(cc.ComplexScoringConfig.KnightCityPoint.Name) ? (int?)cityPointPeopleSaved[cc.ComplexScoringConfig.KnightCityPoint.Name] : null, cc.ComplexScoringConfig.KnightCityPoint.Name + " Saved"));
                                ans.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, cityPointBonuses.ContainsKey(cc.ComplexScoringConfig.KnightCityPoint.Name) ? (TimeSpan?)cityPointBonuses[cc.ComplexScoringConfig.KnightCityPoint.Name] : null, cc.ComplexScoringConfig.KnightCityPoint.Name + " Bonus", null));
                            }
                        }

                        return ans.ToArray();
                    }
                }
            }
        }
	}
}
