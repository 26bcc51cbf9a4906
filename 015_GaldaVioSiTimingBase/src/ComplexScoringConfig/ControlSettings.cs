using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ControlSettings {
        
        private CreatedByDefault createdByDefaultField;
        
        private RoleSelection roleSelectionField;
        
        private RoleRequired[] roleRequiredField;
        
        private RoleProhibited roleProhibitedField;
        
        private RoleNotSelectedPenalty roleNotSelectedPenaltyField;
        
        private StartControl startControlField;
        
        private FinishControl finishControlField;
        
        private CustomOutputGroupControl[] customOutputGroupControlField;
        
        private CustomOutputControl[] customOutputControlField;
        
        private object noRevisitsSameCardCombinationControlField;
        
        private object noConsecutiveVisitsSameCardsControlField;
        
        private object noConsecutiveVisitsTeamField;
        
        private TimeoutStartControl[] timeoutStartControlField;
        
        private TimeoutEndControl[] timeoutEndControlField;
        
        private CompulsoryControl compulsoryControlField;
        
        private TimeControl timeControlField;
        
        private TimeBandControl[] timeBandControlField;
        
        private OrderControl[] orderControlField;
        
        private PointsLevelCheck pointsLevelCheckField;
        
        private PointsControl[] pointsControlField;
        
        private ManualTimeControl manualTimeControlField;
        
        private ManualPointsControl manualPointsControlField;
        
        private PointsBandControls pointsBandControlsField;
        
        private RalriTroControl ralriTroControlField;
        
        private SuperPowerControl superPowerControlField;
        
        private SequenceControl sequenceControlField;
        
        private SequenceCompleteRequiredControl[] sequenceCompleteRequiredControlField;
        
        private SequencesStartControl sequencesStartControlField;
        
        private object speedResetControlField;
        
        private SpeedControl speedControlField;
        
        private ChainControl chainControlField;
        
        private object chainControlDummyField;
        
        private SectionControl sectionControlField;
        
        private SectionChange sectionChangeField;
        
        private object openBandOffsetControlField;
        
        private OpenBand[] openBandField;
        
        private OpenBandRevisitControl[] openBandRevisitControlField;
        
        private EstimateRaceControl estimateRaceControlField;
        
        private EstimateRaceDeclaration estimateRaceDeclarationField;
        
        private object buildSuccessControlField;
        
        private object buildVisitControlField;
        
        private BrainCellControl brainCellControlField;
        
        private CluedoControl cluedoControlField;
        
        private CluedoAccuse cluedoAccuseField;
        
        private CluedoWarrant cluedoWarrantField;
        
        private CluedoCloseMurder cluedoCloseMurderField;
        
        private CluedoMurderer[] cluedoMurdererField;
        
        private object cluedoPHQField;
        
        private TaskStartControl taskStartControlField;
        
        private TaskIPControl taskIPControlField;
        
        private PointsDrainControl pointsDrainControlField;
        
        private LunchBreakControl lunchBreakControlField;
        
        private object lunchBreakAllowedField;
        
        private PortfolioControl portfolioControlField;
        
        private PortfolioImprovementControl portfolioImprovementControlField;
        
        private PortfolioRoleSelectionControl portfolioRoleSelectionControlField;
        
        private object portfolioNumDippedControlField;
        
        private ChessControl chessControlField;
        
        private StarControl[] starControlField;
        
        private ControlGroupControl[] controlGroupControlField;
        
        private SnapSectorControl snapSectorControlField;
        
        private LapControl lapControlField;
        
        private ElectronicEstimateControl electronicEstimateControlField;
        
        private TruckDeliveryControl[] truckDeliveryControlField;
        
        private TruckDepotControl truckDepotControlField;

        private TruckWarehouseControl truckWarehouseControlField;

        private TruckStopControl truckStopControlField;

        private TruckLowBridgeControl[] truckLowBridgeControlField;

        private object snakesAndLaddersResetControlField;

        private SnakesAndLaddersVisitedSquareBonusControl snakesAndLaddersVisitedSquareBonusControlField;

        private DicePointControl[] dicePointControlField;

        private TimeLimitStartControl[] timeLimitStartControlField;

        private TimeLimitDuringControl timeLimitDuringControlField;

        private TimeLimitFinishControl[] timeLimitFinishControlField;

        private TimeLimitAdjustmentControl timeLimitAdjustmentControlField;

        private RevisitControl revisitControlField;

        private object prisonerEscortStartRouteField;

        private PrisonerEscortCheckpoint prisonerEscortCheckpointField;

        private PrisonerEscortDestination prisonerEscortDestinationField;

        private PrisonerEscortOfficer prisonerEscortOfficerField;

        private MissionStartControl missionStartControlField;

        private MissionFinishControl missionFinishControlField;

        private MissionPointControl missionPointControlField;

        private MissionCompletedBonusControl missionCompletedBonusControlField;

        private BoggleControl boggleControlField;

        private object boggleWordEndPointField;

        private BoggleMultiplierControl boggleMultiplierControlField;

        private TreasureShipBuriedDrop treasureShipBuriedDropField;

        private TreasureShipBuriedPickUp treasureShipBuriedPickUpField;

        private TreasureShipTeamShip treasureShipTeamShipField;

        private TreasureShip treasureShipField;

        private TreasureShipNation treasureShipNationField;

        private TreasureShipFinishDropOff treasureShipFinishDropOffField;

        private KeyChestUnlockRequired keyChestUnlockRequiredField;

        private object keyChestChestField;

        private KeyChestKey keyChestKeyField;

        private PrePointRegister[] prePointRegisterField;

        private PrePointRequired[] prePointRequiredField;

        private PrePointClearAll prePointClearAllField;

        private PrePointClear[] prePointClearField;

        private PrePointProhibited[] prePointProhibitedField;

        private TreasureEscapeCheck treasureEscapeCheckField;

        private ConstructionProject constructionProjectField;

        private ConstructionControl constructionControlField;

        private ConstructionAward constructionAwardField;

        private ProjectDevelopmentCompulsoryControl projectDevelopmentCompulsoryControlField;

        private ProjectDevelopmentValueControl projectDevelopmentValueControlField;

        private object projectDevelopmentCompleteControlField;

        private OilPumpingStrokeControl oilPumpingStrokeControlField;

        private OilPumpingSellOilControl oilPumpingSellOilControlField;

        private OilPumpingRepayLoanControl oilPumpingRepayLoanControlField;

        private OilPumpingAquireInfrastructureControl oilPumpingAquireInfrastructureControlField;

        private OilPumpingChangeProductionLevelControl[] oilPumpingChangeProductionLevelControlField;

        private OilPumpingTaskControl oilPumpingTaskControlField;

        private NumberPunchedBonusPenalty[] numberPunchedBonusPenaltyField;

        private SkillsControl skillsControlField;

        private SkillsCheck skillsCheckField;

        private SkillsLevelConsumptionReset[] skillsLevelConsumptionResetField;

        private RunningOutOfTimeControl runningOutOfTimeControlField;

        private ControlSetControl controlSetControlField;

        private ControlSetFinishControl controlSetFinishControlField;

        private object alarmRequiredField;

        private object alarmResetField;

        private MapControl mapControlField;

        private AirTravelControl airTravelControlField;

        private MultiplierControl multiplierControlField;

        private MultiplierTimeBands multiplierTimeBandsField;

        private MultiplierTimeBandTimeSet multiplierTimeBandTimeSetField;

        private MultiplierCountControl multiplierCountControlField;

        private CommodityCollectionControl[] commodityCollectionControlField;

        private CommodityDeliveryControl commodityDeliveryControlField;

        private CommodityCheckNotGotControl commodityCheckNotGotControlField;

        private object noImmediateRevisitResetAllField;

        private SequenceBonusLevelControl sequenceBonusLevelControlField;

        private CompulsorySequenceActive compulsorySequenceActiveField;

        private DealControl dealControlField;

        private PointsTransferControl pointsTransferControlField;

        private TeamCompositionChangeControl teamCompositionChangeControlField;

        private object teamCompositionCheckControlField;

        private PrintManualValue printManualValueField;

        private SportsWorldRankingSportSelectionControl sportsWorldRankingSportSelectionControlField;

        private SportsWorldRankingPlayerSelectionControl sportsWorldRankingPlayerSelectionControlField;

        private SportsWorldRankingAddRankingControl sportsWorldRankingAddRankingControlField;

        private object sportsWorldRankingBonusMultiplierControlField;

        private PendingPointsCollectionControl[] pendingPointsCollectionControlField;

        private PendingPointsDeliveryControl pendingPointsDeliveryControlField;

        private object pendingPointsClearControlField;

        private LeagueControl[] leagueControlField;

        private LeagueWinControl leagueWinControlField;

        private LeaguePromotionControl leaguePromotionControlField;

        private WaterLevelFlowControl waterLevelFlowControlField;

        private WaterLevelPumpControl waterLevelPumpControlField;

        private KnightCityPoint knightCityPointField;

        private KnightPoint knightPointField;

        private KnightProvisionPoint knightProvisionPointField;

        private object knightHealthPointField;

        private EstimateDeliveryStartOrFinishControl estimateDeliveryStartOrFinishControlField;

        private EstimateDeliveryGoodsPointControl estimateDeliveryGoodsPointControlField;

        private EstimateDeliveryDeliveryPointControl estimateDeliveryDeliveryPointControlField;

        private EstimateDeliveryPriorityDeliveryControl estimateDeliveryPriorityDeliveryControlField;

        private TopTrumpControl topTrumpControlField;

        private PokerInitialCardControl pokerInitialCardControlField;

        private object pokerResetControlField;

        private PokerDeckPointControl pokerDeckPointControlField;

        private PokerWildcardControl pokerWildcardControlField;

        private PokerBetControl pokerBetControlField;

        private TakeoverOrAllianceRoleControl takeoverOrAllianceRoleControlField;

        private TakeoverOrAllianceExtraSkillControl takeoverOrAllianceExtraSkillControlField;

        private TakeoverOrAllianceItemControl takeoverOrAllianceItemControlField;

        private LoyaltyCardControl loyaltyCardControlField;

        private LoyaltyCardAccuireCollectible loyaltyCardAccuireCollectibleField;

        private NoRevisitForTime noRevisitForTimeField;

        private CoordinatedItemCollectControl coordinatedItemCollectControlField;

        private object coordinatedItemDeliveryControlField;

        private SnapRoundStartControl snapRoundStartControlField;

        private PortfolioSellAllControl portfolioSellAllControlField;

        private FoodLevelRestaurantControl foodLevelRestaurantControlField;

        private FoodLevelSupplierControl foodLevelSupplierControlField;

        private GolfRoundStartFinishControl golfRoundStartFinishControlField;

        private object golfHoleControlField;

        private BatonRelayLegStartControl batonRelayLegStartControlField;

        private BatonRelayLegFinishControl batonRelayLegFinishControlField;

        private SnookerControl snookerControlField;

        private TeamSequenceControl teamSequenceControlField;

        private BonusPerVisitPerPointsControl bonusPerVisitPerPointsControlField;

        private object allianceJoinControlField;

        private PointsSetMinScoreUpLevelControl pointsSetMinScoreUpLevelControlField;

        private ConsultancyChallengeLevelSelectionControl consultancyChallengeLevelSelectionControlField;

        private ConsultancyChallengeStartControl consultancyChallengeStartControlField;

        private ConsultancyChallengeFinishControl consultancyChallengeFinishControlField;

        private DiseaseCollectionControl diseaseCollectionControlField;

        private object diseaseLaboratoryControlField;

        private object diseaseWarehouseControlField;

        private DiseaseVaccineControl diseaseVaccineControlField;

        private TimeInsideStartOrFinishControl timeInsideStartOrFinishControlField;

        private TimeInsideIncreaseControl timeInsideIncreaseControlField;

        private MinecraftControl minecraftControlField;

        private MinecraftConversionControl minecraftConversionControlField;

        private MinecraftObjectControl minecraftObjectControlField;

        private object minecraftCraftingTableControlField;

        private object minecraftEndoChallengeControlField;

        private BuySellControl buySellControlField;

        private BuySellImprovementControl[] buySellImprovementControlField;

        private BuySellJVControl buySellJVControlField;

        private BonusControlBasedOnFinishTime bonusControlBasedOnFinishTimeField;

        private ClassBasedBonus[] classBasedBonusField;

        private Connect4Reset connect4ResetField;

        private Connect4Column connect4ColumnField;

        private Connect4SelectMode connect4SelectModeField;

        private object connect4DiscPointField;

        private Connect4HardReset connect4HardResetField;

        private object connect4JokerCollectField;

        private object connect4JokerPlayField;

        private PhaseControl[] phaseControlField;

        private HorseRacingHorseControl horseRacingHorseControlField;

        private HorseRacingJockeyControl horseRacingJockeyControlField;

        private HorseRacingTrainerControl horseRacingTrainerControlField;

        private HorseRacingNutritionControl horseRacingNutritionControlField;

        private HorseRacingRaceControl horseRacingRaceControlField;

        private object horseRacingBetControlField;

        private HuntingWeaponControl huntingWeaponControlField;

        private HuntingSkillControl huntingSkillControlField;

        private HuntingControl huntingControlField;

        private WallResourceControl wallResourceControlField;

        private WallControl wallControlField;

        private object biathlonStartControlField;

        private object biathlonLapControlField;

        private BiathlonMissControl biathlonMissControlField;

        private BiathlonFinishControl biathlonFinishControlField;

        private SpaceInvadersDifficultyControl spaceInvadersDifficultyControlField;

        private SpaceInvadersMoveControl spaceInvadersMoveControlField;

        private SpaceInvadersShootControl spaceInvadersShootControlField;

        private SpaceInvadersPowerUpControl spaceInvadersPowerUpControlField;

        private object spaceInvadersNewGameControlField;

        private StartSprintControl startSprintControlField;

        private TourDeFranceRiderControl tourDeFranceRiderControlField;

        private TourDeFranceEtapeControl tourDeFranceEtapeControlField;

        private TourDeFranceSponsorshipControl tourDeFranceSponsorshipControlField;

        private object tourDeFranceRecoveryControlField;

        private SandwichProteinSupplierControl sandwichProteinSupplierControlField;

        private SandwichFillingSupplierControl sandwichFillingSupplierControlField;

        private SandwichProductionControl sandwichProductionControlField;

        private SandwichRetailControl sandwichRetailControlField;

        private CarRaceSeriesRaceControl carRaceSeriesRaceControlField;

        private object carRaceSeriesCarCollectionControlField;

        private object carRaceSeriesRefuelControlField;

        private CarRaceSeriesSponsorControl carRaceSeriesSponsorControlField;

        private CarRaceSeriesRaceTeamControl carRaceSeriesRaceTeamControlField;

        private ManualMarkingSpeedBonusControl manualMarkingSpeedBonusControlField;

        public CreatedByDefault CreatedByDefault {
            get {
                return this.createdByDefaultField;
            }
            set {
                this.createdByDefaultField = value;
            }
        }

        public RoleSelection RoleSelection {
            get {
                return this.roleSelectionField;
            }
            set {
                this.roleSelectionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("RoleRequired")]
        public RoleRequired[] RoleRequired {
            get {
                return this.roleRequiredField;
            }
            set {
                this.roleRequiredField = value;
            }
        }

        public RoleProhibited RoleProhibited {
            get {
                return this.roleProhibitedField;
            }
            set {
                this.roleProhibitedField = value;
            }
        }

        public RoleNotSelectedPenalty RoleNotSelectedPenalty {
            get {
                return this.roleNotSelectedPenaltyField;
            }
            set {
                this.roleNotSelectedPenaltyField = value;
            }
        }

        public StartControl StartControl {
            get {
                return this.startControlField;
            }
            set {
                this.startControlField = value;
            }
        }

        public FinishControl FinishControl {
            get {
                return this.finishControlField;
            }
            set {
                this.finishControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CustomOutputGroupControl")]
        public CustomOutputGroupControl[] CustomOutputGroupControl {
            get {
                return this.customOutputGroupControlField;
            }
            set {
                this.customOutputGroupControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CustomOutputControl")]
        public CustomOutputControl[] CustomOutputControl {
            get {
                return this.customOutputControlField;
            }
            set {
                this.customOutputControlField = value;
            }
        }

        public object NoRevisitsSameCardCombinationControl {
            get {
                return this.noRevisitsSameCardCombinationControlField;
            }
            set {
                this.noRevisitsSameCardCombinationControlField = value;
            }
        }

        public object NoConsecutiveVisitsSameCardsControl {
            get {
                return this.noConsecutiveVisitsSameCardsControlField;
            }
            set {
                this.noConsecutiveVisitsSameCardsControlField = value;
            }
        }

        public object NoConsecutiveVisitsTeam {
            get {
                return this.noConsecutiveVisitsTeamField;
            }
            set {
                this.noConsecutiveVisitsTeamField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeoutStartControl")]
        public TimeoutStartControl[] TimeoutStartControl {
            get {
                return this.timeoutStartControlField;
            }
            set {
                this.timeoutStartControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeoutEndControl")]
        public TimeoutEndControl[] TimeoutEndControl {
            get {
                return this.timeoutEndControlField;
            }
            set {
                this.timeoutEndControlField = value;
            }
        }

        public CompulsoryControl CompulsoryControl {
            get {
                return this.compulsoryControlField;
            }
            set {
                this.compulsoryControlField = value;
            }
        }

        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl {
            get {
                return this.timeBandControlField;
            }
            set {
                this.timeBandControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OrderControl")]
        public OrderControl[] OrderControl {
            get {
                return this.orderControlField;
            }
            set {
                this.orderControlField = value;
            }
        }

        public PointsLevelCheck PointsLevelCheck {
            get {
                return this.pointsLevelCheckField;
            }
            set {
                this.pointsLevelCheckField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl[] PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }

        public ManualTimeControl ManualTimeControl {
            get {
                return this.manualTimeControlField;
            }
            set {
                this.manualTimeControlField = value;
            }
        }

        public ManualPointsControl ManualPointsControl {
            get {
                return this.manualPointsControlField;
            }
            set {
                this.manualPointsControlField = value;
            }
        }

        public PointsBandControls PointsBandControls {
            get {
                return this.pointsBandControlsField;
            }
            set {
                this.pointsBandControlsField = value;
            }
        }

        public RalriTroControl RalriTroControl {
            get {
                return this.ralriTroControlField;
            }
            set {
                this.ralriTroControlField = value;
            }
        }

        public SuperPowerControl SuperPowerControl {
            get {
                return this.superPowerControlField;
            }
            set {
                this.superPowerControlField = value;
            }
        }

        public SequenceControl SequenceControl {
            get {
                return this.sequenceControlField;
            }
            set {
                this.sequenceControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("SequenceCompleteRequiredControl")]
        public SequenceCompleteRequiredControl[] SequenceCompleteRequiredControl {
            get {
                return this.sequenceCompleteRequiredControlField;
            }
            set {
                this.sequenceCompleteRequiredControlField = value;
            }
        }

        public SequencesStartControl SequencesStartControl {
            get {
                return this.sequencesStartControlField;
            }
            set {
                this.sequencesStartControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object SpeedResetControl {
            get {
                return this.speedResetControlField;
            }
            set {
                this.speedResetControlField = value;
            }
        }

        public SpeedControl SpeedControl {
            get {
                return this.speedControlField;
            }
            set {
                this.speedControlField = value;
            }
        }

        public ChainControl ChainControl {
            get {
                return this.chainControlField;
            }
            set {
                this.chainControlField = value;
            }
        }

        public object ChainControlDummy {
            get {
                return this.chainControlDummyField;
            }
            set {
                this.chainControlDummyField = value;
            }
        }

        public SectionControl SectionControl {
            get {
                return this.sectionControlField;
            }
            set {
                this.sectionControlField = value;
            }
        }

        public SectionChange SectionChange {
            get {
                return this.sectionChangeField;
            }
            set {
                this.sectionChangeField = value;
            }
        }

        public object OpenBandOffsetControl {
            get {
                return this.openBandOffsetControlField;
            }
            set {
                this.openBandOffsetControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand[] OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OpenBandRevisitControl")]
        public OpenBandRevisitControl[] OpenBandRevisitControl {
            get {
                return this.openBandRevisitControlField;
            }
            set {
                this.openBandRevisitControlField = value;
            }
        }

        public EstimateRaceControl EstimateRaceControl {
            get {
                return this.estimateRaceControlField;
            }
            set {
                this.estimateRaceControlField = value;
            }
        }

        public EstimateRaceDeclaration EstimateRaceDeclaration {
            get {
                return this.estimateRaceDeclarationField;
            }
            set {
                this.estimateRaceDeclarationField = value;
            }
        }

        public object BuildSuccessControl {
            get {
                return this.buildSuccessControlField;
            }
            set {
                this.buildSuccessControlField = value;
            }
        }

        public object BuildVisitControl {
            get {
                return this.buildVisitControlField;
            }
            set {
                this.buildVisitControlField = value;
            }
        }

        public BrainCellControl BrainCellControl {
            get {
                return this.brainCellControlField;
            }
            set {
                this.brainCellControlField = value;
            }
        }

        public CluedoControl CluedoControl {
            get {
                return this.cluedoControlField;
            }
            set {
                this.cluedoControlField = value;
            }
        }

        public CluedoAccuse CluedoAccuse {
            get {
                return this.cluedoAccuseField;
            }
            set {
                this.cluedoAccuseField = value;
            }
        }

        public CluedoWarrant CluedoWarrant {
            get {
                return this.cluedoWarrantField;
            }
            set {
                this.cluedoWarrantField = value;
            }
        }

        public CluedoCloseMurder CluedoCloseMurder {
            get {
                return this.cluedoCloseMurderField;
            }
            set {
                this.cluedoCloseMurderField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CluedoMurderer")]
        public CluedoMurderer[] CluedoMurderer {
            get {
                return this.cluedoMurdererField;
            }
            set {
                this.cluedoMurdererField = value;
            }
        }

        public object CluedoPHQ {
            get {
                return this.cluedoPHQField;
            }
            set {
                this.cluedoPHQField = value;
            }
        }

        public TaskStartControl TaskStartControl {
            get {
                return this.taskStartControlField;
            }
            set {
                this.taskStartControlField = value;
            }
        }

        public TaskIPControl TaskIPControl {
            get {
                return this.taskIPControlField;
            }
            set {
                this.taskIPControlField = value;
            }
        }

        public PointsDrainControl PointsDrainControl {
            get {
                return this.pointsDrainControlField;
            }
            set {
                this.pointsDrainControlField = value;
            }
        }

        public LunchBreakControl LunchBreakControl {
            get {
                return this.lunchBreakControlField;
            }
            set {
                this.lunchBreakControlField = value;
            }
        }

        public object LunchBreakAllowed {
            get {
                return this.lunchBreakAllowedField;
            }
            set {
                this.lunchBreakAllowedField = value;
            }
        }

        public PortfolioControl PortfolioControl {
            get {
                return this.portfolioControlField;
            }
            set {
                this.portfolioControlField = value;
            }
        }

        public PortfolioImprovementControl PortfolioImprovementControl {
            get {
                return this.portfolioImprovementControlField;
            }
            set {
                this.portfolioImprovementControlField = value;
            }
        }

        public PortfolioRoleSelectionControl PortfolioRoleSelectionControl {
            get {
                return this.portfolioRoleSelectionControlField;
            }
            set {
                this.portfolioRoleSelectionControlField = value;
            }
        }

        public object PortfolioNumDippedControl {
            get {
                return this.portfolioNumDippedControlField;
            }
            set {
                this.portfolioNumDippedControlField = value;
            }
        }

        public ChessControl ChessControl {
            get {
                return this.chessControlField;
            }
            set {
                this.chessControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StarControl")]
        public StarControl[] StarControl {
            get {
                return this.starControlField;
            }
            set {
                this.starControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ControlGroupControl")]
        public ControlGroupControl[] ControlGroupControl {
            get {
                return this.controlGroupControlField;
            }
            set {
                this.controlGroupControlField = value;
            }
        }

        public SnapSectorControl SnapSectorControl {
            get {
                return this.snapSectorControlField;
            }
            set {
                this.snapSectorControlField = value;
            }
        }

        public LapControl LapControl {
            get {
                return this.lapControlField;
            }
            set {
                this.lapControlField = value;
            }
        }

        public ElectronicEstimateControl ElectronicEstimateControl {
            get {
                return this.electronicEstimateControlField;
            }
            set {
                this.electronicEstimateControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TruckDeliveryControl")]
        public TruckDeliveryControl[] TruckDeliveryControl {
            get {
                return this.truckDeliveryControlField;
            }
            set {
                this.truckDeliveryControlField = value;
            }
        }

        public TruckDepotControl TruckDepotControl {
            get {
                return this.truckDepotControlField;
            }
            set {
                this.truckDepotControlField = value;
            }
        }

        public TruckWarehouseControl TruckWarehouseControl {
            get {
                return this.truckWarehouseControlField;
            }
            set {
                this.truckWarehouseControlField = value;
            }
        }

        public TruckStopControl TruckStopControl {
            get {
                return this.truckStopControlField;
            }
            set {
                this.truckStopControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TruckLowBridgeControl")]
        public TruckLowBridgeControl[] TruckLowBridgeControl {
            get {
                return this.truckLowBridgeControlField;
            }
            set {
                this.truckLowBridgeControlField = value;
            }
        }

        public object SnakesAndLaddersResetControl {
            get {
                return this.snakesAndLaddersResetControlField;
            }
            set {
                this.snakesAndLaddersResetControlField = value;
            }
        }

        public SnakesAndLaddersVisitedSquareBonusControl SnakesAndLaddersVisitedSquareBonusControl {
            get {
                return this.snakesAndLaddersVisitedSquareBonusControlField;
            }
            set {
                this.snakesAndLaddersVisitedSquareBonusControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("DicePointControl")]
        public DicePointControl[] DicePointControl {
            get {
                return this.dicePointControlField;
            }
            set {
                this.dicePointControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeLimitStartControl")]
        public TimeLimitStartControl[] TimeLimitStartControl {
            get {
                return this.timeLimitStartControlField;
            }
            set {
                this.timeLimitStartControlField = value;
            }
        }

        public TimeLimitDuringControl TimeLimitDuringControl {
            get {
                return this.timeLimitDuringControlField;
            }
            set {
                this.timeLimitDuringControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeLimitFinishControl")]
        public TimeLimitFinishControl[] TimeLimitFinishControl {
            get {
                return this.timeLimitFinishControlField;
            }
            set {
                this.timeLimitFinishControlField = value;
            }
        }

        public TimeLimitAdjustmentControl TimeLimitAdjustmentControl {
            get {
                return this.timeLimitAdjustmentControlField;
            }
            set {
                this.timeLimitAdjustmentControlField = value;
            }
        }

        public RevisitControl RevisitControl {
            get {
                return this.revisitControlField;
            }
            set {
                this.revisitControlField = value;
            }
        }

        public object PrisonerEscortStartRoute {
            get {
                return this.prisonerEscortStartRouteField;
            }
            set {
                this.prisonerEscortStartRouteField = value;
            }
        }

        public PrisonerEscortCheckpoint PrisonerEscortCheckpoint {
            get {
                return this.prisonerEscortCheckpointField;
            }
            set {
                this.prisonerEscortCheckpointField = value;
            }
        }

        public PrisonerEscortDestination PrisonerEscortDestination {
            get {
                return this.prisonerEscortDestinationField;
            }
            set {
                this.prisonerEscortDestinationField = value;
            }
        }

        public PrisonerEscortOfficer PrisonerEscortOfficer {
            get {
                return this.prisonerEscortOfficerField;
            }
            set {
                this.prisonerEscortOfficerField = value;
            }
        }

        public MissionStartControl MissionStartControl {
            get {
                return this.missionStartControlField;
            }
            set {
                this.missionStartControlField = value;
            }
        }

        public MissionFinishControl MissionFinishControl {
            get {
                return this.missionFinishControlField;
            }
            set {
                this.missionFinishControlField = value;
            }
        }

        public MissionPointControl MissionPointControl {
            get {
                return this.missionPointControlField;
            }
            set {
                this.missionPointControlField = value;
            }
        }

        public MissionCompletedBonusControl MissionCompletedBonusControl {
            get {
                return this.missionCompletedBonusControlField;
            }
            set {
                this.missionCompletedBonusControlField = value;
            }
        }

        public BoggleControl BoggleControl {
            get {
                return this.boggleControlField;
            }
            set {
                this.boggleControlField = value;
            }
        }

        public object BoggleWordEndPoint {
            get {
                return this.boggleWordEndPointField;
            }
            set {
                this.boggleWordEndPointField = value;
            }
        }

        public BoggleMultiplierControl BoggleMultiplierControl {
            get {
                return this.boggleMultiplierControlField;
            }
            set {
                this.boggleMultiplierControlField = value;
            }
        }

        public TreasureShipBuriedDrop TreasureShipBuriedDrop {
            get {
                return this.treasureShipBuriedDropField;
            }
            set {
                this.treasureShipBuriedDropField = value;
            }
        }

        public TreasureShipBuriedPickUp TreasureShipBuriedPickUp {
            get {
                return this.treasureShipBuriedPickUpField;
            }
            set {
                this.treasureShipBuriedPickUpField = value;
            }
        }

        public TreasureShipTeamShip TreasureShipTeamShip {
            get {
                return this.treasureShipTeamShipField;
            }
            set {
                this.treasureShipTeamShipField = value;
            }
        }

        public TreasureShip TreasureShip {
            get {
                return this.treasureShipField;
            }
            set {
                this.treasureShipField = value;
            }
        }

        public TreasureShipNation TreasureShipNation {
            get {
                return this.treasureShipNationField;
            }
            set {
                this.treasureShipNationField = value;
            }
        }

        public TreasureShipFinishDropOff TreasureShipFinishDropOff {
            get {
                return this.treasureShipFinishDropOffField;
            }
            set {
                this.treasureShipFinishDropOffField = value;
            }
        }

        public KeyChestUnlockRequired KeyChestUnlockRequired {
            get {
                return this.keyChestUnlockRequiredField;
            }
            set {
                this.keyChestUnlockRequiredField = value;
            }
        }

        public object KeyChestChest {
            get {
                return this.keyChestChestField;
            }
            set {
                this.keyChestChestField = value;
            }
        }

        public KeyChestKey KeyChestKey {
            get {
                return this.keyChestKeyField;
            }
            set {
                this.keyChestKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PrePointRegister")]
        public PrePointRegister[] PrePointRegister {
            get {
                return this.prePointRegisterField;
            }
            set {
                this.prePointRegisterField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PrePointRequired")]
        public PrePointRequired[] PrePointRequired {
            get {
                return this.prePointRequiredField;
            }
            set {
                this.prePointRequiredField = value;
            }
        }

        public PrePointClearAll PrePointClearAll {
            get {
                return this.prePointClearAllField;
            }
            set {
                this.prePointClearAllField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PrePointClear")]
        public PrePointClear[] PrePointClear {
            get {
                return this.prePointClearField;
            }
            set {
                this.prePointClearField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PrePointProhibited")]
        public PrePointProhibited[] PrePointProhibited {
            get {
                return this.prePointProhibitedField;
            }
            set {
                this.prePointProhibitedField = value;
            }
        }

        public TreasureEscapeCheck TreasureEscapeCheck {
            get {
                return this.treasureEscapeCheckField;
            }
            set {
                this.treasureEscapeCheckField = value;
            }
        }

        public ConstructionProject ConstructionProject {
            get {
                return this.constructionProjectField;
            }
            set {
                this.constructionProjectField = value;
            }
        }

        public ConstructionControl ConstructionControl {
            get {
                return this.constructionControlField;
            }
            set {
                this.constructionControlField = value;
            }
        }

        public ConstructionAward ConstructionAward {
            get {
                return this.constructionAwardField;
            }
            set {
                this.constructionAwardField = value;
            }
        }

        public ProjectDevelopmentCompulsoryControl ProjectDevelopmentCompulsoryControl {
            get {
                return this.projectDevelopmentCompulsoryControlField;
            }
            set {
                this.projectDevelopmentCompulsoryControlField = value;
            }
        }

        public ProjectDevelopmentValueControl ProjectDevelopmentValueControl {
            get {
                return this.projectDevelopmentValueControlField;
            }
            set {
                this.projectDevelopmentValueControlField = value;
            }
        }

        public object ProjectDevelopmentCompleteControl {
            get {
                return this.projectDevelopmentCompleteControlField;
            }
            set {
                this.projectDevelopmentCompleteControlField = value;
            }
        }

        public OilPumpingStrokeControl OilPumpingStrokeControl {
            get {
                return this.oilPumpingStrokeControlField;
            }
            set {
                this.oilPumpingStrokeControlField = value;
            }
        }

        public OilPumpingSellOilControl OilPumpingSellOilControl {
            get {
                return this.oilPumpingSellOilControlField;
            }
            set {
                this.oilPumpingSellOilControlField = value;
            }
        }

        public OilPumpingRepayLoanControl OilPumpingRepayLoanControl {
            get {
                return this.oilPumpingRepayLoanControlField;
            }
            set {
                this.oilPumpingRepayLoanControlField = value;
            }
        }

        public OilPumpingAquireInfrastructureControl OilPumpingAquireInfrastructureControl {
            get {
                return this.oilPumpingAquireInfrastructureControlField;
            }
            set {
                this.oilPumpingAquireInfrastructureControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OilPumpingChangeProductionLevelControl")]
        public OilPumpingChangeProductionLevelControl[] OilPumpingChangeProductionLevelControl {
            get {
                return this.oilPumpingChangeProductionLevelControlField;
            }
            set {
                this.oilPumpingChangeProductionLevelControlField = value;
            }
        }

        public OilPumpingTaskControl OilPumpingTaskControl {
            get {
                return this.oilPumpingTaskControlField;
            }
            set {
                this.oilPumpingTaskControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("NumberPunchedBonusPenalty")]
        public NumberPunchedBonusPenalty[] NumberPunchedBonusPenalty {
            get {
                return this.numberPunchedBonusPenaltyField;
            }
            set {
                this.numberPunchedBonusPenaltyField = value;
            }
        }

        public SkillsControl SkillsControl {
            get {
                return this.skillsControlField;
            }
            set {
                this.skillsControlField = value;
            }
        }

        public SkillsCheck SkillsCheck {
            get {
                return this.skillsCheckField;
            }
            set {
                this.skillsCheckField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("SkillsLevelConsumptionReset")]
        public SkillsLevelConsumptionReset[] SkillsLevelConsumptionReset {
            get {
                return this.skillsLevelConsumptionResetField;
            }
            set {
                this.skillsLevelConsumptionResetField = value;
            }
        }

        public RunningOutOfTimeControl RunningOutOfTimeControl {
            get {
                return this.runningOutOfTimeControlField;
            }
            set {
                this.runningOutOfTimeControlField = value;
            }
        }

        public ControlSetControl ControlSetControl {
            get {
                return this.controlSetControlField;
            }
            set {
                this.controlSetControlField = value;
            }
        }

        public ControlSetFinishControl ControlSetFinishControl {
            get {
                return this.controlSetFinishControlField;
            }
            set {
                this.controlSetFinishControlField = value;
            }
        }

        public object AlarmRequired {
            get {
                return this.alarmRequiredField;
            }
            set {
                this.alarmRequiredField = value;
            }
        }

        public object AlarmReset {
            get {
                return this.alarmResetField;
            }
            set {
                this.alarmResetField = value;
            }
        }

        public MapControl MapControl {
            get {
                return this.mapControlField;
            }
            set {
                this.mapControlField = value;
            }
        }

        public AirTravelControl AirTravelControl {
            get {
                return this.airTravelControlField;
            }
            set {
                this.airTravelControlField = value;
            }
        }

        public MultiplierControl MultiplierControl {
            get {
                return this.multiplierControlField;
            }
            set {
                this.multiplierControlField = value;
            }
        }

        public MultiplierTimeBands MultiplierTimeBands {
            get {
                return this.multiplierTimeBandsField;
            }
            set {
                this.multiplierTimeBandsField = value;
            }
        }

        public MultiplierTimeBandTimeSet MultiplierTimeBandTimeSet {
            get {
                return this.multiplierTimeBandTimeSetField;
            }
            set {
                this.multiplierTimeBandTimeSetField = value;
            }
        }

        public MultiplierCountControl MultiplierCountControl {
            get {
                return this.multiplierCountControlField;
            }
            set {
                this.multiplierCountControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CommodityCollectionControl")]
        public CommodityCollectionControl[] CommodityCollectionControl {
            get {
                return this.commodityCollectionControlField;
            }
            set {
                this.commodityCollectionControlField = value;
            }
        }

        public CommodityDeliveryControl CommodityDeliveryControl {
            get {
                return this.commodityDeliveryControlField;
            }
            set {
                this.commodityDeliveryControlField = value;
            }
        }

        public CommodityCheckNotGotControl CommodityCheckNotGotControl {
            get {
                return this.commodityCheckNotGotControlField;
            }
            set {
                this.commodityCheckNotGotControlField = value;
            }
        }

        public object NoImmediateRevisitResetAll {
            get {
                return this.noImmediateRevisitResetAllField;
            }
            set {
                this.noImmediateRevisitResetAllField = value;
            }
        }

        public SequenceBonusLevelControl SequenceBonusLevelControl {
            get {
                return this.sequenceBonusLevelControlField;
            }
            set {
                this.sequenceBonusLevelControlField = value;
            }
        }

        public CompulsorySequenceActive CompulsorySequenceActive {
            get {
                return this.compulsorySequenceActiveField;
            }
            set {
                this.compulsorySequenceActiveField = value;
            }
        }

        public DealControl DealControl {
            get {
                return this.dealControlField;
            }
            set {
                this.dealControlField = value;
            }
        }

        public PointsTransferControl PointsTransferControl {
            get {
                return this.pointsTransferControlField;
            }
            set {
                this.pointsTransferControlField = value;
            }
        }

        public TeamCompositionChangeControl TeamCompositionChangeControl {
            get {
                return this.teamCompositionChangeControlField;
            }
            set {
                this.teamCompositionChangeControlField = value;
            }
        }

        public object TeamCompositionCheckControl {
            get {
                return this.teamCompositionCheckControlField;
            }
            set {
                this.teamCompositionCheckControlField = value;
            }
        }

        public PrintManualValue PrintManualValue {
            get {
                return this.printManualValueField;
            }
            set {
                this.printManualValueField = value;
            }
        }

        public SportsWorldRankingSportSelectionControl SportsWorldRankingSportSelectionControl {
            get {
                return this.sportsWorldRankingSportSelectionControlField;
            }
            set {
                this.sportsWorldRankingSportSelectionControlField = value;
            }
        }

        public SportsWorldRankingPlayerSelectionControl SportsWorldRankingPlayerSelectionControl {
            get {
                return this.sportsWorldRankingPlayerSelectionControlField;
            }
            set {
                this.sportsWorldRankingPlayerSelectionControlField = value;
            }
        }

        public SportsWorldRankingAddRankingControl SportsWorldRankingAddRankingControl {
            get {
                return this.sportsWorldRankingAddRankingControlField;
            }
            set {
                this.sportsWorldRankingAddRankingControlField = value;
            }
        }

        public object SportsWorldRankingBonusMultiplierControl {
            get {
                return this.sportsWorldRankingBonusMultiplierControlField;
            }
            set {
                this.sportsWorldRankingBonusMultiplierControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PendingPointsCollectionControl")]
        public PendingPointsCollectionControl[] PendingPointsCollectionControl {
            get {
                return this.pendingPointsCollectionControlField;
            }
            set {
                this.pendingPointsCollectionControlField = value;
            }
        }

        public PendingPointsDeliveryControl PendingPointsDeliveryControl {
            get {
                return this.pendingPointsDeliveryControlField;
            }
            set {
                this.pendingPointsDeliveryControlField = value;
            }
        }

        public object PendingPointsClearControl {
            get {
                return this.pendingPointsClearControlField;
            }
            set {
                this.pendingPointsClearControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("LeagueControl")]
        public LeagueControl[] LeagueControl {
            get {
                return this.leagueControlField;
            }
            set {
                this.leagueControlField = value;
            }
        }

        public LeagueWinControl LeagueWinControl {
            get {
                return this.leagueWinControlField;
            }
            set {
                this.leagueWinControlField = value;
            }
        }

        public LeaguePromotionControl LeaguePromotionControl {
            get {
                return this.leaguePromotionControlField;
            }
            set {
                this.leaguePromotionControlField = value;
            }
        }

        public WaterLevelFlowControl WaterLevelFlowControl {
            get {
                return this.waterLevelFlowControlField;
            }
            set {
                this.waterLevelFlowControlField = value;
            }
        }

        public WaterLevelPumpControl WaterLevelPumpControl {
            get {
                return this.waterLevelPumpControlField;
            }
            set {
                this.waterLevelPumpControlField = value;
            }
        }

        public KnightCityPoint KnightCityPoint {
            get {
                return this.knightCityPointField;
            }
            set {
                this.knightCityPointField = value;
            }
        }

        public KnightPoint KnightPoint {
            get {
                return this.knightPointField;
            }
            set {
                this.knightPointField = value;
            }
        }

        public KnightProvisionPoint KnightProvisionPoint {
            get {
                return this.knightProvisionPointField;
            }
            set {
                this.knightProvisionPointField = value;
            }
        }

        public object KnightHealthPoint {
            get {
                return this.knightHealthPointField;
            }
            set {
                this.knightHealthPointField = value;
            }
        }

        public EstimateDeliveryStartOrFinishControl EstimateDeliveryStartOrFinishControl {
            get {
                return this.estimateDeliveryStartOrFinishControlField;
            }
            set {
                this.estimateDeliveryStartOrFinishControlField = value;
            }
        }

        public EstimateDeliveryGoodsPointControl EstimateDeliveryGoodsPointControl {
            get {
                return this.estimateDeliveryGoodsPointControlField;
            }
            set {
                this.estimateDeliveryGoodsPointControlField = value;
            }
        }

        public EstimateDeliveryDeliveryPointControl EstimateDeliveryDeliveryPointControl {
            get {
                return this.estimateDeliveryDeliveryPointControlField;
            }
            set {
                this.estimateDeliveryDeliveryPointControlField = value;
            }
        }

        public EstimateDeliveryPriorityDeliveryControl EstimateDeliveryPriorityDeliveryControl {
            get {
                return this.estimateDeliveryPriorityDeliveryControlField;
            }
            set {
                this.estimateDeliveryPriorityDeliveryControlField = value;
            }
        }

        public TopTrumpControl TopTrumpControl {
            get {
                return this.topTrumpControlField;
            }
            set {
                this.topTrumpControlField = value;
            }
        }

        public PokerInitialCardControl PokerInitialCardControl {
            get {
                return this.pokerInitialCardControlField;
            }
            set {
                this.pokerInitialCardControlField = value;
            }
        }

        public object PokerResetControl {
            get {
                return this.pokerResetControlField;
            }
            set {
                this.pokerResetControlField = value;
            }
        }

        public PokerDeckPointControl PokerDeckPointControl {
            get {
                return this.pokerDeckPointControlField;
            }
            set {
                this.pokerDeckPointControlField = value;
            }
        }

        public PokerWildcardControl PokerWildcardControl {
            get {
                return this.pokerWildcardControlField;
            }
            set {
                this.pokerWildcardControlField = value;
            }
        }

        public PokerBetControl PokerBetControl {
            get {
                return this.pokerBetControlField;
            }
            set {
                this.pokerBetControlField = value;
            }
        }

        public TakeoverOrAllianceRoleControl TakeoverOrAllianceRoleControl {
            get {
                return this.takeoverOrAllianceRoleControlField;
            }
            set {
                this.takeoverOrAllianceRoleControlField = value;
            }
        }

        public TakeoverOrAllianceExtraSkillControl TakeoverOrAllianceExtraSkillControl {
            get {
                return this.takeoverOrAllianceExtraSkillControlField;
            }
            set {
                this.takeoverOrAllianceExtraSkillControlField = value;
            }
        }

        public TakeoverOrAllianceItemControl TakeoverOrAllianceItemControl {
            get {
                return this.takeoverOrAllianceItemControlField;
            }
            set {
                this.takeoverOrAllianceItemControlField = value;
            }
        }

        public LoyaltyCardControl LoyaltyCardControl {
            get {
                return this.loyaltyCardControlField;
            }
            set {
                this.loyaltyCardControlField = value;
            }
        }

        public LoyaltyCardAccuireCollectible LoyaltyCardAccuireCollectible {
            get {
                return this.loyaltyCardAccuireCollectibleField;
            }
            set {
                this.loyaltyCardAccuireCollectibleField = value;
            }
        }

        public NoRevisitForTime NoRevisitForTime {
            get {
                return this.noRevisitForTimeField;
            }
            set {
                this.noRevisitForTimeField = value;
            }
        }

        public CoordinatedItemCollectControl CoordinatedItemCollectControl {
            get {
                return this.coordinatedItemCollectControlField;
            }
            set {
                this.coordinatedItemCollectControlField = value;
            }
        }

        public object CoordinatedItemDeliveryControl {
            get {
                return this.coordinatedItemDeliveryControlField;
            }
            set {
                this.coordinatedItemDeliveryControlField = value;
            }
        }

        public SnapRoundStartControl SnapRoundStartControl {
            get {
                return this.snapRoundStartControlField;
            }
            set {
                this.snapRoundStartControlField = value;
            }
        }

        public PortfolioSellAllControl PortfolioSellAllControl {
            get {
                return this.portfolioSellAllControlField;
            }
            set {
                this.portfolioSellAllControlField = value;
            }
        }

        public FoodLevelRestaurantControl FoodLevelRestaurantControl {
            get {
                return this.foodLevelRestaurantControlField;
            }
            set {
                this.foodLevelRestaurantControlField = value;
            }
        }

        public FoodLevelSupplierControl FoodLevelSupplierControl {
            get {
                return this.foodLevelSupplierControlField;
            }
            set {
                this.foodLevelSupplierControlField = value;
            }
        }

        public GolfRoundStartFinishControl GolfRoundStartFinishControl {
            get {
                return this.golfRoundStartFinishControlField;
            }
            set {
                this.golfRoundStartFinishControlField = value;
            }
        }

        public object GolfHoleControl {
            get {
                return this.golfHoleControlField;
            }
            set {
                this.golfHoleControlField = value;
            }
        }

        public BatonRelayLegStartControl BatonRelayLegStartControl {
            get {
                return this.batonRelayLegStartControlField;
            }
            set {
                this.batonRelayLegStartControlField = value;
            }
        }

        public BatonRelayLegFinishControl BatonRelayLegFinishControl {
            get {
                return this.batonRelayLegFinishControlField;
            }
            set {
                this.batonRelayLegFinishControlField = value;
            }
        }

        public SnookerControl SnookerControl {
            get {
                return this.snookerControlField;
            }
            set {
                this.snookerControlField = value;
            }
        }

        public TeamSequenceControl TeamSequenceControl {
            get {
                return this.teamSequenceControlField;
            }
            set {
                this.teamSequenceControlField = value;
            }
        }

        public BonusPerVisitPerPointsControl BonusPerVisitPerPointsControl {
            get {
                return this.bonusPerVisitPerPointsControlField;
            }
            set {
                this.bonusPerVisitPerPointsControlField = value;
            }
        }

        public object AllianceJoinControl {
            get {
                return this.allianceJoinControlField;
            }
            set {
                this.allianceJoinControlField = value;
            }
        }

        public PointsSetMinScoreUpLevelControl PointsSetMinScoreUpLevelControl {
            get {
                return this.pointsSetMinScoreUpLevelControlField;
            }
            set {
                this.pointsSetMinScoreUpLevelControlField = value;
            }
        }

        public ConsultancyChallengeLevelSelectionControl ConsultancyChallengeLevelSelectionControl {
            get {
                return this.consultancyChallengeLevelSelectionControlField;
            }
            set {
                this.consultancyChallengeLevelSelectionControlField = value;
            }
        }

        public ConsultancyChallengeStartControl ConsultancyChallengeStartControl {
            get {
                return this.consultancyChallengeStartControlField;
            }
            set {
                this.consultancyChallengeStartControlField = value;
            }
        }

        public ConsultancyChallengeFinishControl ConsultancyChallengeFinishControl {
            get {
                return this.consultancyChallengeFinishControlField;
            }
            set {
                this.consultancyChallengeFinishControlField = value;
            }
        }

        public DiseaseCollectionControl DiseaseCollectionControl {
            get {
                return this.diseaseCollectionControlField;
            }
            set {
                this.diseaseCollectionControlField = value;
            }
        }

        public object DiseaseLaboratoryControl {
            get {
                return this.diseaseLaboratoryControlField;
            }
            set {
                this.diseaseLaboratoryControlField = value;
            }
        }

        public object DiseaseWarehouseControl {
            get {
                return this.diseaseWarehouseControlField;
            }
            set {
                this.diseaseWarehouseControlField = value;
            }
        }

        public DiseaseVaccineControl DiseaseVaccineControl {
            get {
                return this.diseaseVaccineControlField;
            }
            set {
                this.diseaseVaccineControlField = value;
            }
        }

        public TimeInsideStartOrFinishControl TimeInsideStartOrFinishControl {
            get {
                return this.timeInsideStartOrFinishControlField;
            }
            set {
                this.timeInsideStartOrFinishControlField = value;
            }
        }

        public TimeInsideIncreaseControl TimeInsideIncreaseControl {
            get {
                return this.timeInsideIncreaseControlField;
            }
            set {
                this.timeInsideIncreaseControlField = value;
            }
        }

        public MinecraftControl MinecraftControl {
            get {
                return this.minecraftControlField;
            }
            set {
                this.minecraftControlField = value;
            }
        }

        public MinecraftConversionControl MinecraftConversionControl {
            get {
                return this.minecraftConversionControlField;
            }
            set {
                this.minecraftConversionControlField = value;
            }
        }

        public MinecraftObjectControl MinecraftObjectControl {
            get {
                return this.minecraftObjectControlField;
            }
            set {
                this.minecraftObjectControlField = value;
            }
        }

        public object MinecraftCraftingTableControl {
            get {
                return this.minecraftCraftingTableControlField;
            }
            set {
                this.minecraftCraftingTableControlField = value;
            }
        }

        public object MinecraftEndoChallengeControl {
            get {
                return this.minecraftEndoChallengeControlField;
            }
            set {
                this.minecraftEndoChallengeControlField = value;
            }
        }

        public BuySellControl BuySellControl {
            get {
                return this.buySellControlField;
            }
            set {
                this.buySellControlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("BuySellImprovementControl")]
        public BuySellImprovementControl[] BuySellImprovementControl {
            get {
                return this.buySellImprovementControlField;
            }
            set {
                this.buySellImprovementControlField = value;
            }
        }

        public BuySellJVControl BuySellJVControl {
            get {
                return this.buySellJVControlField;
            }
            set {
                this.buySellJVControlField = value;
            }
        }

        public BonusControlBasedOnFinishTime BonusControlBasedOnFinishTime {
            get {
                return this.bonusControlBasedOnFinishTimeField;
            }
            set {
                this.bonusControlBasedOnFinishTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ClassBasedBonus")]
        public ClassBasedBonus[] ClassBasedBonus {
            get {
                return this.classBasedBonusField;
            }
            set {
                this.classBasedBonusField = value;
            }
        }

        public Connect4Reset Connect4Reset {
            get {
                return this.connect4ResetField;
            }
            set {
                this.connect4ResetField = value;
            }
        }

        public Connect4Column Connect4Column {
            get {
                return this.connect4ColumnField;
            }
            set {
                this.connect4ColumnField = value;
            }
        }

        public Connect4SelectMode Connect4SelectMode {
            get {
                return this.connect4SelectModeField;
            }
            set {
                this.connect4SelectModeField = value;
            }
        }

        public object Connect4DiscPoint {
            get {
                return this.connect4DiscPointField;
            }
            set {
                this.connect4DiscPointField = value;
            }
        }

        public Connect4HardReset Connect4HardReset {
            get {
                return this.connect4HardResetField;
            }
            set {
                this.connect4HardResetField = value;
            }
        }

        public object Connect4JokerCollect {
            get {
                return this.connect4JokerCollectField;
            }
            set {
                this.connect4JokerCollectField = value;
            }
        }

        public object Connect4JokerPlay {
            get {
                return this.connect4JokerPlayField;
            }
            set {
                this.connect4JokerPlayField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PhaseControl")]
        public PhaseControl[] PhaseControl {
            get {
                return this.phaseControlField;
            }
            set {
                this.phaseControlField = value;
            }
        }

        public HorseRacingHorseControl HorseRacingHorseControl {
            get {
                return this.horseRacingHorseControlField;
            }
            set {
                this.horseRacingHorseControlField = value;
            }
        }

        public HorseRacingJockeyControl HorseRacingJockeyControl {
            get {
                return this.horseRacingJockeyControlField;
            }
            set {
                this.horseRacingJockeyControlField = value;
            }
        }

        public HorseRacingTrainerControl HorseRacingTrainerControl {
            get {
                return this.horseRacingTrainerControlField;
            }
            set {
                this.horseRacingTrainerControlField = value;
            }
        }

        public HorseRacingNutritionControl HorseRacingNutritionControl {
            get {
                return this.horseRacingNutritionControlField;
            }
            set {
                this.horseRacingNutritionControlField = value;
            }
        }

        public HorseRacingRaceControl HorseRacingRaceControl {
            get {
                return this.horseRacingRaceControlField;
            }
            set {
                this.horseRacingRaceControlField = value;
            }
        }

        public object HorseRacingBetControl {
            get {
                return this.horseRacingBetControlField;
            }
            set {
                this.horseRacingBetControlField = value;
            }
        }

        public HuntingWeaponControl HuntingWeaponControl {
            get {
                return this.huntingWeaponControlField;
            }
            set {
                this.huntingWeaponControlField = value;
            }
        }

        public HuntingSkillControl HuntingSkillControl {
            get {
                return this.huntingSkillControlField;
            }
            set {
                this.huntingSkillControlField = value;
            }
        }

        public HuntingControl HuntingControl {
            get {
                return this.huntingControlField;
            }
            set {
                this.huntingControlField = value;
            }
        }

        public WallResourceControl WallResourceControl {
            get {
                return this.wallResourceControlField;
            }
            set {
                this.wallResourceControlField = value;
            }
        }

        public WallControl WallControl {
            get {
                return this.wallControlField;
            }
            set {
                this.wallControlField = value;
            }
        }

        public object BiathlonStartControl {
            get {
                return this.biathlonStartControlField;
            }
            set {
                this.biathlonStartControlField = value;
            }
        }

        public object BiathlonLapControl {
            get {
                return this.biathlonLapControlField;
            }
            set {
                this.biathlonLapControlField = value;
            }
        }

        public BiathlonMissControl BiathlonMissControl {
            get {
                return this.biathlonMissControlField;
            }
            set {
                this.biathlonMissControlField = value;
            }
        }

        public BiathlonFinishControl BiathlonFinishControl {
            get {
                return this.biathlonFinishControlField;
            }
            set {
                this.biathlonFinishControlField = value;
            }
        }

        public SpaceInvadersDifficultyControl SpaceInvadersDifficultyControl {
            get {
                return this.spaceInvadersDifficultyControlField;
            }
            set {
                this.spaceInvadersDifficultyControlField = value;
            }
        }

        public SpaceInvadersMoveControl SpaceInvadersMoveControl {
            get {
                return this.spaceInvadersMoveControlField;
            }
            set {
                this.spaceInvadersMoveControlField = value;
            }
        }

        public SpaceInvadersShootControl SpaceInvadersShootControl {
            get {
                return this.spaceInvadersShootControlField;
            }
            set {
                this.spaceInvadersShootControlField = value;
            }
        }

        public SpaceInvadersPowerUpControl SpaceInvadersPowerUpControl {
            get {
                return this.spaceInvadersPowerUpControlField;
            }
            set {
                this.spaceInvadersPowerUpControlField = value;
            }
        }

        public object SpaceInvadersNewGameControl {
            get {
                return this.spaceInvadersNewGameControlField;
            }
            set {
                this.spaceInvadersNewGameControlField = value;
            }
        }

        public StartSprintControl StartSprintControl {
            get {
                return this.startSprintControlField;
            }
            set {
                this.startSprintControlField = value;
            }
        }

        public TourDeFranceRiderControl TourDeFranceRiderControl {
            get {
                return this.tourDeFranceRiderControlField;
            }
            set {
                this.tourDeFranceRiderControlField = value;
            }
        }

        public TourDeFranceEtapeControl TourDeFranceEtapeControl {
            get {
                return this.tourDeFranceEtapeControlField;
            }
            set {
                this.tourDeFranceEtapeControlField = value;
            }
        }

        public TourDeFranceSponsorshipControl TourDeFranceSponsorshipControl {
            get {
                return this.tourDeFranceSponsorshipControlField;
            }
            set {
                this.tourDeFranceSponsorshipControlField = value;
            }
        }

        public object TourDeFranceRecoveryControl {
            get {
                return this.tourDeFranceRecoveryControlField;
            }
            set {
                this.tourDeFranceRecoveryControlField = value;
            }
        }

        public SandwichProteinSupplierControl SandwichProteinSupplierControl {
            get {
                return this.sandwichProteinSupplierControlField;
            }
            set {
                this.sandwichProteinSupplierControlField = value;
            }
        }

        public SandwichFillingSupplierControl SandwichFillingSupplierControl {
            get {
                return this.sandwichFillingSupplierControlField;
            }
            set {
                this.sandwichFillingSupplierControlField = value;
            }
        }

        public SandwichProductionControl SandwichProductionControl {
            get {
                return this.sandwichProductionControlField;
            }
            set {
                this.sandwichProductionControlField = value;
            }
        }

        public SandwichRetailControl SandwichRetailControl {
            get {
                return this.sandwichRetailControlField;
            }
            set {
                this.sandwichRetailControlField = value;
            }
        }

        public CarRaceSeriesRaceControl CarRaceSeriesRaceControl {
            get {
                return this.carRaceSeriesRaceControlField;
            }
            set {
                this.carRaceSeriesRaceControlField = value;
            }
        }

        public object CarRaceSeriesCarCollectionControl {
            get {
                return this.carRaceSeriesCarCollectionControlField;
            }
            set {
                this.carRaceSeriesCarCollectionControlField = value;
            }
        }

        public object CarRaceSeriesRefuelControl {
            get {
                return this.carRaceSeriesRefuelControlField;
            }
            set {
                this.carRaceSeriesRefuelControlField = value;
            }
        }

        public CarRaceSeriesSponsorControl CarRaceSeriesSponsorControl {
            get {
                return this.carRaceSeriesSponsorControlField;
            }
            set {
                this.carRaceSeriesSponsorControlField = value;
            }
        }

        public CarRaceSeriesRaceTeamControl CarRaceSeriesRaceTeamControl {
            get {
                return this.carRaceSeriesRaceTeamControlField;
            }
            set {
                this.carRaceSeriesRaceTeamControlField = value;
            }
        }

        public ManualMarkingSpeedBonusControl ManualMarkingSpeedBonusControl {
            get {
                return this.manualMarkingSpeedBonusControlField;
            }
            set {
                this.manualMarkingSpeedBonusControlField = value;
            }
        }
    }
}
