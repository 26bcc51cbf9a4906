/*
 * Scores a truck delivery course through several kinds of control. Depot controls assign a truck
 * type. Warehouse controls load cargo whose weight depends on which weight bands are open at the
 * punch time. Stop controls count fuel and rest stops, low-bridge controls penalise trucks of a
 * matching type, and delivery controls award a bonus when the cargo matches. State is kept either
 * per card number or once for the team, chosen by TruckSettings.PerCard, and each handler branches
 * on that flag. IsInvalid rejects a warehouse punch when there is no truck, when extra cargo is
 * not allowed, or when the load falls outside the truck's weight limits. Fuel and rest counts
 * restart at each new truck or load, and cargo is emptied at every delivery control.
 * AfterAllPunches scores the number of deliveries made.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class TruckResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Sums the weight of every band at this warehouse whose open band covers the
                /// window between the punch's earliest and latest times. Example: bands of 5 and 10
                /// with only the first open give 5. A punch with no times loads 0.
                /// </summary>
                private decimal WarehouseControlWeight(TeamPunch punch)
                {
                    decimal totalWeight = 0;
                    if (punch.AnyNonNullPunchTimes)
                    {
                        foreach (TruckWarehouseWeightBand weightBand in punch.Control.ComplexScoringConfig.TruckWarehouseControl.TruckWarehouseWeightBand)
                        {
                            if (openBandResultComponent.IsOpen(weightBand.OpenBand, MinPunchTime(punch, false).Value, MaxPunchTime(punch, false).Value))
                            {
                                totalWeight += weightBand.Weight;
                            }
                        }
                    }
                    return totalWeight;
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;
                    if (punch.Control.ComplexScoringConfig.TruckWarehouseControl != null)
                    {
                        // With PerCard, every card that punched is checked against its own truck
                        // and cargo.
                        if (Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (GaldaVio.Base.CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                // The call sits before the || so it runs for every card and adds
                                // its notes, even after an earlier card has already made the punch
                                // invalid. One failing card makes the whole punch invalid.
                                invalid = IsInvalidWarehouseControl(line, punch, cardNumberToTruckType[cardNumber], cardNumberToCargos[cardNumber]) || (invalid == true);
                            }
                        }
                        else
                        {
                            invalid = IsInvalidWarehouseControl(line, punch, teamTruckType, teamCargos);
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Result of comparing a delivery control with a truck's cargo. It is either no
                /// suitable cargo, the right cargo but missing fuel or rest stops, or a full match
                /// that earns the delivery.
                /// </summary>
                private enum MatchCargoStatus
                {
                    NotMatch,
                    MatchWithProblem,
                    Match
                }

                /// <summary>
                /// Checks in order: no truck; then, when multiple cargo is not allowed, any cargo
                /// already on board; then the combined weight of this load and existing cargo
                /// against the truck's limits. Example: limits 10 to 20, carrying 8, loading 15
                /// gives 23 and "Weight exceeded".
                /// </summary>
                private bool IsInvalidWarehouseControl(ResultLine line, TeamPunch punch, TruckType truckType, List<Cargo> cargos)
                {
                    bool invalid = false;
                    if (truckType == null)
                    {
                        line.AddNote("No truck");
                        invalid = true;
                    }
                    else if (cargos.Count > 0 && !Result.course.ComplexScoringConfig.TruckSettings.MultipleCargoAllowed)
                    {
                        line.AddNote("Already got " + Result.course.ComplexScoringConfig.TruckSettings.GoodsName);
                        invalid = true;
                    }
                    else
                    {
                        decimal controlWeight = WarehouseControlWeight(punch);
                        foreach (Cargo cargo in cargos)
                        {
                            controlWeight += cargo.Weight;
                        }
                        // The limits are inclusive: a total equal to WeightMin or WeightMax
                        // passes.
                        if (controlWeight < truckType.WeightMin)
                        {
                            line.AddNote("Underweight");
                            invalid = true;
                        }
                        else if (controlWeight > truckType.WeightMax)
                        {
                            line.AddNote("Weight exceeded");
                            invalid = true;
                            if (Result.course.ComplexScoringConfig.TruckSettings.OverWeightCargoLost)
                            {
                                // cargos is the list held in the card or team state, so clearing
                                // it here empties the truck during the validity check itself.
                                cargos.Clear();
                            }
                        }
                    }
                    return invalid;
                }

                /// <summary>
                /// Returns the first truck type whose name matches exactly. A null or empty name,
                /// or no match, gives null.
                /// </summary>
                private TruckType FindTruckType(string truckName)
                {
                    if (string.IsNullOrEmpty(truckName) == false)
                    {
                        foreach (TruckType truckType in Result.course.ComplexScoringConfig.TruckSettings.TruckType)
                        {
                            if (truckType.Name == truckName)
                            {
                                return truckType;
                            }
                        }
                    }
                    return null;
                }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (punch.Control.ComplexScoringConfig.TruckDepotControl != null && invalid == false)
                    {
                        // A depot punch replaces the truck and starts it empty, with zero fuel and
                        // rest stops.
                        TruckType truckType = FindTruckType(punch.Control.ComplexScoringConfig.TruckDepotControl.TruckType);
                        if (truckType == null)
                        {
                            // An unknown type only adds a note; the current truck and cargo are
                            // kept.
                            line.AddNote("Unknown truck type " + punch.Control.ComplexScoringConfig.TruckDepotControl.TruckType);
                        }
                        else if (Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (GaldaVio.Base.CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                cardNumberToTruckType[cardNumber] = truckType;
                                cardNumberToCargos[cardNumber].Clear();
                                // Stop counts only cover stops made since the latest depot or
                                // warehouse punch.
                                cardNumberToFuelStops[cardNumber] = 0;
                                cardNumberToRestStops[cardNumber] = 0;
                            }
                        }
                        else
                        {
                            teamTruckType = truckType;
                            teamCargos.Clear();
                            teamFuelStops = 0;
                            teamRestStops = 0;
                        }
                    }
                    if (punch.Control.ComplexScoringConfig.TruckWarehouseControl != null && invalid == false)
                    {
                        decimal cargoWeight = WarehouseControlWeight(punch);
                        // The weight is worked out again with the same band check used by
                        // IsInvalidWarehouseControl. One Cargo object is shared by every card that
                        // punched this control.
                        Cargo cargo = new Cargo(punch.Control.ComplexScoringConfig.TruckWarehouseControl.GoodType, cargoWeight);
                        line.AddNote(cargoWeight.ToString() + Result.course.ComplexScoringConfig.TruckSettings.WeightUnit + " " + Result.course.ComplexScoringConfig.TruckSettings.GoodsName + " loaded");
                        if (Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (GaldaVio.Base.CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                cardNumberToCargos[cardNumber].Add(cargo);
                                // Loading resets the fuel and rest counts, so only stops after the
                                // latest load count towards the next delivery.
                                cardNumberToFuelStops[cardNumber] = 0;
                                cardNumberToRestStops[cardNumber] = 0;
                            }
                        }
                        else
                        {
                            teamCargos.Add(cargo);
                            teamFuelStops = 0;
                            teamRestStops = 0;
                        }
                    }
                    // A stop control may count as a fuel stop, a rest stop or both.
                    if (punch.Control.ComplexScoringConfig.TruckStopControl != null && invalid == false)
                    {
                        if (Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (GaldaVio.Base.CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                if (punch.Control.ComplexScoringConfig.TruckStopControl.Fuel)
                                {
                                    cardNumberToFuelStops[cardNumber]++;
                                }
                                if (punch.Control.ComplexScoringConfig.TruckStopControl.Rest)
                                {
                                    cardNumberToRestStops[cardNumber]++;
                                }
                            }
                        }
                        else
                        {
                            if (punch.Control.ComplexScoringConfig.TruckStopControl.Fuel)
                            {
                                teamFuelStops++;
                            }
                            if (punch.Control.ComplexScoringConfig.TruckStopControl.Rest)
                            {
                                teamRestStops++;
                            }
                        }
                    }
                    if (punch.Control.ComplexScoringConfig.TruckLowBridgeControl != null && invalid == false)
                    {
                        // Each low-bridge definition at the control is checked. With PerCard it is
                        // checked once per card, so two cards with the matching truck type each
                        // get the penalty.
                        foreach (TruckLowBridgeControl lowBridgeControl in punch.Control.ComplexScoringConfig.TruckLowBridgeControl)
                        {
                            if (Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                            {
                                foreach (GaldaVio.Base.CardNumber cardNumber in punch.CardNumbersPunched)
                                {
                                    LowBridge(line, punch, cardNumberToTruckType[cardNumber], lowBridgeControl);
                                }
                            }
                            else
                            {
                                LowBridge(line, punch, teamTruckType, lowBridgeControl);
                            }
                        }
                    }
                    if (punch.Control.ComplexScoringConfig.TruckDeliveryControl != null)
                    {
                        // Matching and awards depend on validity, but the cargo is cleared below
                        // even for an invalid punch.
                        if (invalid == false)
                        {
                            foreach (TruckDeliveryControl deliveryControl in punch.Control.ComplexScoringConfig.TruckDeliveryControl)
                            {
                                MatchCargoStatus matchCargo = MatchCargoStatus.NotMatch;
                                if (Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                                {
                                    foreach (GaldaVio.Base.CardNumber cardNumber in punch.CardNumbersPunched)
                                    {
                                        // The first card whose cargo gives any status other than
                                        // NotMatch decides the result; later cards are not
                                        // checked.
                                        MatchCargoStatus singleMatchCargo = MatchCargo(line, deliveryControl, cardNumberToTruckType[cardNumber], cardNumberToCargos[cardNumber],
                                            cardNumberToFuelStops[cardNumber], cardNumberToRestStops[cardNumber]);
                                        if (singleMatchCargo != MatchCargoStatus.NotMatch)
                                        {
                                            matchCargo = singleMatchCargo;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    matchCargo = MatchCargo(line, deliveryControl, teamTruckType, teamCargos, teamFuelStops, teamRestStops);
                                }

                                // MatchWithProblem has no case here, so it awards nothing beyond
                                // the notes MatchCargo already added.
                                switch (matchCargo)
                                {
                                    case MatchCargoStatus.NotMatch:
                                        // The "Wrong" note is added only when the control has
                                        // exactly one delivery definition.
                                        if (punch.Control.ComplexScoringConfig.TruckDeliveryControl.Length == 1)
                                        {
                                            line.AddNote("Wrong " + Result.course.ComplexScoringConfig.TruckSettings.GoodsName);
                                        }
                                        break;
                                    case MatchCargoStatus.Match:
                                        // deliveriesComplete is keyed by delivery definition, so
                                        // each one is awarded once, however many times it is
                                        // matched.
                                        if (deliveriesComplete.ContainsKey(deliveryControl))
                                        {
                                            line.AddNote("Already delivered");
                                        }
                                        else
                                        {
                                            ResultDetailTotal bonusPenAward = null;
                                            line.AddNote("Delivery complete");
                                            if (deliveryControl.BonusPenaltyTimeOrPoints != null)
                                            {
                                                bonusPenAward = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, null, deliveryControl.BonusPenaltyTimeOrPoints, null);
                                            }
                                            // The delivery is stored even when there is no bonus,
                                            // with a null value, so ExportColumns can still mark
                                            // it as done.
                                            deliveriesComplete.Add(deliveryControl, bonusPenAward);
                                        }
                                        break;
                                }
                            }
                        }
                        // Every delivery-control punch empties the cargo, whether it matched or
                        // not.
                        if (Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                        {
                            foreach (GaldaVio.Base.CardNumber cardNumber in punch.CardNumbersPunched)
                            {
                                cardNumberToCargos[cardNumber].Clear();
                            }
                        }
                        else
                        {
                            teamCargos.Clear();
                        }
                    }
                }

                private void LowBridge(ResultLine line, TeamPunch punch, TruckType truckType, TruckLowBridgeControl lowBridge)
                {
                    // Only a truck whose type name equals the bridge's TruckType collides; no
                    // truck means no penalty.
                    if (truckType != null && truckType.Name == lowBridge.TruckType)
                    {
                        line.AddNote("Bridge collision");
                        if (lowBridge.TimeControl != null)
                        {
                            // The time-control result is collected for the low-bridge export
                            // column.
                            lowBridgePensTotal.Add(timeControlComponent.ProcessPunch(Result, line, punch.Control, lowBridge.TimeControl));
                        }
                    }
                }

                /// <summary>
                /// Looks for the first cargo with the required good and, if a weight is set, that
                /// exact weight. A cargo with the right good but the wrong weight is skipped, so a
                /// later cargo can still match.
                /// </summary>
                private MatchCargoStatus MatchCargo(ResultLine line, TruckDeliveryControl deliveryControl, TruckType truckType,
                    List<Cargo> cargos, int fuelStops, int restStops)
                {
                    MatchCargoStatus matchStatus = MatchCargoStatus.NotMatch;

                    foreach (Cargo cargo in cargos)
                    {
                        if (cargo.Good == deliveryControl.GoodRequired)
                        {
                            if (deliveryControl.Weight != null && cargo.Weight != deliveryControl.Weight.Value)
                            {
                                continue;
                            }
                            matchStatus = MatchCargoStatus.Match;
                            break;
                        }
                    }

                    if (matchStatus == MatchCargoStatus.Match)
                    {
                        if (deliveryControl.Mileage != null)
                        {
                            // Integer division gives the number of stops needed. Example: mileage
                            // 250 with a fuel requirement of 100 needs 2 fuel stops; with 1 made,
                            // "Out of fuel" is noted. Both the fuel and the rest note can be added
                            // for one delivery.
                            int requiredFuelStops = deliveryControl.Mileage.Value / truckType.FuelRequirement;
                            int requiredRestStops = deliveryControl.Mileage.Value / truckType.RestRequirement;
                            if (fuelStops < requiredFuelStops)
                            {
                                line.AddNote("Out of fuel");
                                matchStatus = MatchCargoStatus.MatchWithProblem;
                            }
                            if (restStops < requiredRestStops)
                            {
                                line.AddNote("Too tired");
                                matchStatus = MatchCargoStatus.MatchWithProblem;
                            }
                        }
                    }

                    return matchStatus;
                }

                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    if (Result.course.ComplexScoringConfig.TruckSettings.BonusPenaltyRange != null)
                    {
                        // Builds text such as "1 delivery complete" or "3 deliveries complete";
                        // zero takes the plural.
                        string descriptionForCardNumberZero = deliveriesComplete.Count.ToString() + " deliver";
                        if (deliveriesComplete.Count == 1)
                        {
                            descriptionForCardNumberZero += "y";
                        }
                        else
                        {
                            descriptionForCardNumberZero += "ies";
                        }
                        descriptionForCardNumberZero += " complete";

                        // The delivery count is the value scored against the range.
                        bonusPenaltyRangeComponent.AddRangeResultLines(Result, Result.course.ComplexScoringConfig.TruckSettings.BonusPenaltyRange, deliveriesComplete.Count, descriptionForCardNumberZero);
                    }
                }

                /// <summary>
                /// True if any control on the course has low-bridge settings. On such a course the
                /// penalty column appears for every entry, even when no penalty was incurred.
                /// </summary>
                private bool LowBridgePensExist
                {
                    get
                    {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.TruckLowBridgeControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);
                        if (LowBridgePensExist)
                        {
                            exportColumns.Add(new ExportColumnResultDetail(Result.course, Result.entryConcrete,
                                new ResultDetailTotal(Result, lowBridgePensTotal.ToArray()),
                                "Low Bridge Penalties", false));
                        }
                        // Adds two columns per delivery definition, in course control order: a
                        // done flag, which is "true" or empty, and the bonus, which is null when
                        // not delivered or when no bonus is set.
                        foreach (CourseControl courseControl in Result.course.OnlyVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.TruckDeliveryControl != null)
                            {
                                foreach (TruckDeliveryControl deliveryControlPen in courseControl.ComplexScoringConfig.TruckDeliveryControl)
                                {
                                    // The column name is the control's short name, then the weight
                                    // with its unit when one is required, then the good.
                                    string deliveryName = Result.course.Event.ControlNamingModel.CourseControlNameShort(courseControl);
                                    if (deliveryControlPen.Weight != null)
                                    {
                                        deliveryName += " " + deliveryControlPen.Weight.Value.ToString() + Result.course.ComplexScoringConfig.TruckSettings.WeightUnit;
                                    }
                                    deliveryName += " " + deliveryControlPen.GoodRequired;
                                    exportColumns.Add(new ExportColumnString(Result.entryConcrete, deliveriesComplete.ContainsKey(deliveryControlPen) ? "true" : string.Empty, deliveryName));
                                    exportColumns.Add(new ExportColumnResultDetail(Result.course,
                                        Result.entryConcrete, deliveriesComplete.ContainsKey(deliveryControlPen) ? deliveriesComplete[deliveryControlPen] : null, deliveryName + " Bonus", false));
                                }
                            }
                        }
                        return exportColumns.ToArray();
                    }
                }

                /// <summary>
                /// Immutable pair of the good's name and the weight loaded at a warehouse.
                /// </summary>
                private class Cargo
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
            }
        }
    }
}
