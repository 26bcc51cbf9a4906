/*
 * Prepares the state for scoring a truck-delivery course, used only when the course has truck
 * settings. InitaliseStorage creates the result components, delivery totals and low-bridge penalty
 * list, then keeps truck type, cargo list and fuel and rest stop counts either per card number or
 * once for the whole team, depending on TruckSettings.PerCard. Each card, or the team, starts with
 * the truck type found for StartWithTruck and with no cargo or stops.
 */
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class TruckResultProcessor : ResultProcessorBaseNew
            {
                private TimeControlResultComponent timeControlComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeComponent;
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
                private OpenBandResultComponent openBandResultComponent;
                /// <summary>
                /// Per-card state, filled only when PerCard is set; in team mode these dictionaries
                /// are created but stay empty.
                /// </summary>
                private Dictionary<Base.CardNumber, ComplexScoringConfig.TruckType> cardNumberToTruckType;
                private Dictionary<Base.CardNumber, List<Cargo>> cardNumberToCargos;
                private Dictionary<Base.CardNumber, int> cardNumberToFuelStops;
                private Dictionary<Base.CardNumber, int> cardNumberToRestStops;
                /// <summary>
                /// Team-wide state, assigned only when PerCard is not set.
                /// </summary>
                private ComplexScoringConfig.TruckType teamTruckType;
                private List<Cargo> teamCargos;
                private int teamFuelStops;
                private int teamRestStops;
                private Dictionary<ComplexScoringConfig.TruckDeliveryControl, ResultDetailTotal> deliveriesComplete;
                private List<ResultDetail> lowBridgePensTotal;

                public TruckResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get
                    {
                        return this.Result.course.ComplexScoringConfig.TruckSettings != null;
                    }
                }

                /// <summary>
                /// Replaces every component and collection, so calling it again discards all
                /// earlier state.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.timeControlComponent = new TimeControlResultComponent();
                    this.bonusPenaltyRangeComponent = new BonusPenaltyRangeResultComponent();
                    this.bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    this.openBandResultComponent = new OpenBandResultComponent();
                    this.cardNumberToTruckType = new Dictionary<Base.CardNumber, ComplexScoringConfig.TruckType>();
                    this.cardNumberToCargos = new Dictionary<Base.CardNumber, List<Cargo>>();
                    this.cardNumberToFuelStops = new Dictionary<Base.CardNumber, int>();
                    this.cardNumberToRestStops = new Dictionary<Base.CardNumber, int>();
                    this.deliveriesComplete = new Dictionary<ComplexScoringConfig.TruckDeliveryControl, ResultDetailTotal>();
                    this.lowBridgePensTotal = new List<ResultDetail>();
                    if (this.Result.course.ComplexScoringConfig.TruckSettings.PerCard)
                    {
                        // Dictionary.Add throws ArgumentException if a card number appears twice
                        // in Result.cardNumbers.
                        foreach (Base.CardNumber cn in this.Result.cardNumbers)
                        {
                            this.cardNumberToTruckType.Add(cn, FindTruckType(this.Result.course.ComplexScoringConfig.TruckSettings.StartWithTruck));
                            this.cardNumberToCargos.Add(cn, new List<Cargo>());
                            this.cardNumberToFuelStops.Add(cn, 0);
                            this.cardNumberToRestStops.Add(cn, 0);
                        }
                    }
                    else
                    {
                        this.teamTruckType = FindTruckType(this.Result.course.ComplexScoringConfig.TruckSettings.StartWithTruck);
                        this.teamCargos = new List<Cargo>();
                        this.teamFuelStops = 0;
                        this.teamRestStops = 0;
                    }
                }
            }
        }
    }
}
