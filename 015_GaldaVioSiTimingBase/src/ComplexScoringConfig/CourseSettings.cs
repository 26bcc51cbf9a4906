namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CourseSettings {
        
        private CreatedByDefault createdByDefaultField;
        
        private ExportColumnResultDetailExpand[] exportColumnResultDetailExpandField;
        
        private ExportColumnForPublishing[] exportColumnForPublishingField;
        
        private ManualValueField[] manualValueFieldField;
        
        private ManualValueRankingPoints[] manualValueRankingPointsField;
        
        private CustomOutputGroup[] customOutputGroupField;
        
        private CourseTimeLimitSettings courseTimeLimitSettingsField;
        
        private FixedRolesSettings fixedRolesSettingsField;
        
        private object showStatusField;
        
        private ExportControlsVisited exportControlsVisitedField;
        
        private TimeSettings timeSettingsField;

        private PointsSettings[] pointsSettingsField;

        private object elapsedTimeSettingsField;
        
        private RalriTroSettings ralriTroSettingsField;
        
        private SuperPowerSettings superPowerSettingsField;

        private SequenceSettings[] sequenceSettingsField;

        private SnapSettings snapSettingsField;

        private SnapSectorSettings snapSectorSettingsField;

        private SectionSettings sectionSettingsField;

        private EstimateRaceSettings estimateRaceSettingsField;

        private BuildSettings buildSettingsField;

        private BrainCellSettings brainCellSettingsField;

        private CluedoSettings cluedoSettingsField;

        private TaskSettings taskSettingsField;

        private PointsDrainSettings pointsDrainSettingsField;

        private LunchBreakSettings lunchBreakSettingsField;

        private PortfolioSettings portfolioSettingsField;

        private StarSettings[] starSettingsField;
        
        private ControlGroup[] controlGroupField;
        
        private NumberControlGroupsVisited[] numberControlGroupsVisitedField;

        private LapSettings[] lapSettingsField;

        private TruckSettings truckSettingsField;
        
        private SnakesAndLaddersSettings[] snakesAndLaddersSettingsField;
        
        private PrisonerEscortSettings prisonerEscortSettingsField;

        private MissionSettings missionSettingsField;
        
        private BoggleSettings boggleSettingsField;

        private TreasureShipSettings treasureShipSettingsField;

        private KeyChestKey[] keyChestSettingsField;

        private TreasureEscapeSettings treasureEscapeSettingsField;

        private ConstructionSettings constructionSettingsField;

        private ProjectDevelopmentSettings projectDevelopmentSettingsField;

        private OilPumpingSettings oilPumpingSettingsField;

        private ControlSetSettings controlSetSettingsField;

        private RunningOutOfTimeSettings runningOutOfTimeSettingsField;

        private AlarmSettings alarmSettingsField;

        private MapSettings mapSettingsField;

        private AirTravelSettings airTravelSettingsField;

        private PrePointLimit prePointLimitField;

        private PrePointPreSetValues prePointPreSetValuesField;

        private PrePointProhibited[] prePointFinishField;

        private PrePointFinishTime[] prePointFinishTimeField;

        private CommodityCollectionSettings commodityCollectionSettingsField;

        private DealSettings dealSettingsField;
        private MultiplierDefaults multiplierDefaultsField;
        private MultiplierCountRanges[] multiplierCountRangesField;

        private SportsWorldRankingSettings sportsWorldRankingSettingsField;

        private LeagueSettings leagueSettingsField;

        private WaterLevelSettings waterLevelSettingsField;

        private KnightSettings knightSettingsField;

        private EstimateDeliverySettings estimateDeliverySettingsField;

        private TopTrumpSettings topTrumpSettingsField;

        private PokerSettings pokerSettingsField;

        private TakeoverOrAllianceSettings takeoverOrAllianceSettingsField;

        private LoyaltyCardSettings loyaltyCardSettingsField;

        private CoordinatedItemDeliverySettings coordinatedItemDeliverySettingsField;

        private FoodLevelSettings foodLevelSettingsField;

        private GolfRankingSettings golfRankingSettingsField;

        private BatonRelaySettings batonRelaySettingsField;

        private SnookerSettings snookerSettingsField;

        private TimeoutTotalSettings timeoutTotalSettingsField;

        private TeamSequenceSettings teamSequenceSettingsField;

        private ConsultancyChallengeSettings consultancyChallengeSettingsField;

        private DiseaseSettings diseaseSettingsField;

        private TimeLimitTotal timeLimitTotalField;

        private TimeInsideSettings timeInsideSettingsField;

        private MinecraftSettings minecraftSettingsField;

        private BuySellSettings buySellSettingsField;

        private Connect4Settings connect4SettingsField;

        private PhaseSettings phaseSettingsField;

        private HorseRacingSettings horseRacingSettingsField;

        private NextEventStartTimeRange nextEventStartTimeRangeField;

        private HuntingSettings huntingSettingsField;
        private WallSettings wallSettingsField;
        private JVSettings[] jVSettingsField;
        private SpaceInvadersSettings spaceInvadersSettingsField;
        private TourDeFranceSettings tourDeFranceSettingsField;
        private SandwichSettings sandwichSettingsField;

        private CarRaceSeriesSettings carRaceSeriesSettingsField;

        private bool teamResultSheetAppliesOverrideField;

        private bool teamResultSheetAppliesOverrideFieldSpecified;

        public CreatedByDefault CreatedByDefault {
            get {
                return this.createdByDefaultField;
            }
            set {
                this.createdByDefaultField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ExportColumnResultDetailExpand")]
        public ExportColumnResultDetailExpand[] ExportColumnResultDetailExpand {
            get {
                return this.exportColumnResultDetailExpandField;
            }
            set {
                this.exportColumnResultDetailExpandField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ExportColumnForPublishing")]
        public ExportColumnForPublishing[] ExportColumnForPublishing {
            get {
                return this.exportColumnForPublishingField;
            }
            set {
                this.exportColumnForPublishingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ManualValueField")]
        public ManualValueField[] ManualValueField {
            get {
                return this.manualValueFieldField;
            }
            set {
                this.manualValueFieldField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ManualValueRankingPoints")]
        public ManualValueRankingPoints[] ManualValueRankingPoints {
            get {
                return this.manualValueRankingPointsField;
            }
            set {
                this.manualValueRankingPointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomOutputGroup")]
        public CustomOutputGroup[] CustomOutputGroup {
            get {
                return this.customOutputGroupField;
            }
            set {
                this.customOutputGroupField = value;
            }
        }
        
        public CourseTimeLimitSettings CourseTimeLimitSettings {
            get {
                return this.courseTimeLimitSettingsField;
            }
            set {
                this.courseTimeLimitSettingsField = value;
            }
        }
        
        public FixedRolesSettings FixedRolesSettings {
            get {
                return this.fixedRolesSettingsField;
            }
            set {
                this.fixedRolesSettingsField = value;
            }
        }
        
        public object ShowStatus {
            get {
                return this.showStatusField;
            }
            set {
                this.showStatusField = value;
            }
        }
        
        public ExportControlsVisited ExportControlsVisited {
            get {
                return this.exportControlsVisitedField;
            }
            set {
                this.exportControlsVisitedField = value;
            }
        }
        
        public TimeSettings TimeSettings {
            get {
                return this.timeSettingsField;
            }
            set {
                this.timeSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PointsSettings")]
        public PointsSettings[] PointsSettings {
            get {
                return this.pointsSettingsField;
            }
            set {
                this.pointsSettingsField = value;
            }
        }
        
        public object ElapsedTimeSettings {
            get {
                return this.elapsedTimeSettingsField;
            }
            set {
                this.elapsedTimeSettingsField = value;
            }
        }
        
        public RalriTroSettings RalriTroSettings {
            get {
                return this.ralriTroSettingsField;
            }
            set {
                this.ralriTroSettingsField = value;
            }
        }
        
        public SuperPowerSettings SuperPowerSettings {
            get {
                return this.superPowerSettingsField;
            }
            set {
                this.superPowerSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SequenceSettings")]
        public SequenceSettings[] SequenceSettings {
            get {
                return this.sequenceSettingsField;
            }
            set {
                this.sequenceSettingsField = value;
            }
        }
        
        public SnapSettings SnapSettings {
            get {
                return this.snapSettingsField;
            }
            set {
                this.snapSettingsField = value;
            }
        }
        
        public SnapSectorSettings SnapSectorSettings {
            get {
                return snapSectorSettingsField;
            }
            set {
                snapSectorSettingsField = value;
            }
        }
        
        public SectionSettings SectionSettings {
            get {
                return this.sectionSettingsField;
            }
            set {
                this.sectionSettingsField = value;
            }
        }
        
        public EstimateRaceSettings EstimateRaceSettings {
            get {
                return this.estimateRaceSettingsField;
            }
            set {
                this.estimateRaceSettingsField = value;
            }
        }
        
        public BuildSettings BuildSettings {
            get {
                return this.buildSettingsField;
            }
            set {
                this.buildSettingsField = value;
            }
        }
        
        public BrainCellSettings BrainCellSettings {
            get {
                return this.brainCellSettingsField;
            }
            set {
                this.brainCellSettingsField = value;
            }
        }
        
        public CluedoSettings CluedoSettings {
            get {
                return this.cluedoSettingsField;
            }
            set {
                this.cluedoSettingsField = value;
            }
        }
        
        public TaskSettings TaskSettings {
            get {
                return this.taskSettingsField;
            }
            set {
                this.taskSettingsField = value;
            }
        }
        
        public PointsDrainSettings PointsDrainSettings {
            get {
                return this.pointsDrainSettingsField;
            }
            set {
                this.pointsDrainSettingsField = value;
            }
        }
        
        public LunchBreakSettings LunchBreakSettings {
            get {
                return this.lunchBreakSettingsField;
            }
            set {
                this.lunchBreakSettingsField = value;
            }
        }
        
        public PortfolioSettings PortfolioSettings {
            get {
                return this.portfolioSettingsField;
            }
            set {
                this.portfolioSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StarSettings")]
        public StarSettings[] StarSettings {
            get {
                return this.starSettingsField;
            }
            set {
                this.starSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ControlGroup")]
        public ControlGroup[] ControlGroup {
            get {
                return this.controlGroupField;
            }
            set {
                this.controlGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NumberControlGroupsVisited")]
        public NumberControlGroupsVisited[] NumberControlGroupsVisited {
            get {
                return this.numberControlGroupsVisitedField;
            }
            set {
                this.numberControlGroupsVisitedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LapSettings")]
        public LapSettings[] LapSettings {
            get {
                return this.lapSettingsField;
            }
            set {
                this.lapSettingsField = value;
            }
        }

        public TruckSettings TruckSettings {
            get {
                return this.truckSettingsField;
            }
            set {
                this.truckSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SnakesAndLaddersSettings")]
        public SnakesAndLaddersSettings[] SnakesAndLaddersSettings {
            get {
                return this.snakesAndLaddersSettingsField;
            }
            set {
                this.snakesAndLaddersSettingsField = value;
            }
        }
        
        public PrisonerEscortSettings PrisonerEscortSettings {
            get {
                return this.prisonerEscortSettingsField;
            }
            set {
                this.prisonerEscortSettingsField = value;
            }
        }
        
        public MissionSettings MissionSettings {
            get {
                return this.missionSettingsField;
            }
            set {
                this.missionSettingsField = value;
            }
        }
        
        public BoggleSettings BoggleSettings {
            get {
                return this.boggleSettingsField;
            }
            set {
                this.boggleSettingsField = value;
            }
        }
        
        public TreasureShipSettings TreasureShipSettings {
            get {
                return this.treasureShipSettingsField;
            }
            set {
                this.treasureShipSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("KeyChestKey", IsNullable=false)]
        public KeyChestKey[] KeyChestSettings {
            get {
                return this.keyChestSettingsField;
            }
            set {
                this.keyChestSettingsField = value;
            }
        }
        
        public TreasureEscapeSettings TreasureEscapeSettings {
            get {
                return this.treasureEscapeSettingsField;
            }
            set {
                this.treasureEscapeSettingsField = value;
            }
        }
        
        public ConstructionSettings ConstructionSettings {
            get {
                return this.constructionSettingsField;
            }
            set {
                this.constructionSettingsField = value;
            }
        }
        
        public ProjectDevelopmentSettings ProjectDevelopmentSettings {
            get {
                return this.projectDevelopmentSettingsField;
            }
            set {
                this.projectDevelopmentSettingsField = value;
            }
        }
        
        public OilPumpingSettings OilPumpingSettings {
            get {
                return this.oilPumpingSettingsField;
            }
            set {
                this.oilPumpingSettingsField = value;
            }
        }
        
        public ControlSetSettings ControlSetSettings {
            get {
                return this.controlSetSettingsField;
            }
            set {
                this.controlSetSettingsField = value;
            }
        }
        
        public RunningOutOfTimeSettings RunningOutOfTimeSettings {
            get {
                return this.runningOutOfTimeSettingsField;
            }
            set {
                this.runningOutOfTimeSettingsField = value;
            }
        }
        
        public AlarmSettings AlarmSettings {
            get {
                return this.alarmSettingsField;
            }
            set {
                this.alarmSettingsField = value;
            }
        }
        
        public MapSettings MapSettings {
            get {
                return this.mapSettingsField;
            }
            set {
                this.mapSettingsField = value;
            }
        }
        
        public AirTravelSettings AirTravelSettings {
            get {
                return this.airTravelSettingsField;
            }
            set {
                this.airTravelSettingsField = value;
            }
        }
        
        public PrePointLimit PrePointLimit {
            get {
                return this.prePointLimitField;
            }
            set {
                this.prePointLimitField = value;
            }
        }
        
        public PrePointPreSetValues PrePointPreSetValues {
            get {
                return this.prePointPreSetValuesField;
            }
            set {
                this.prePointPreSetValuesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("PrePointProhibited", IsNullable=false)]
        public PrePointProhibited[] PrePointFinish {
            get {
                return this.prePointFinishField;
            }
            set {
                this.prePointFinishField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PrePointFinishTime")]
        public PrePointFinishTime[] PrePointFinishTime {
            get {
                return this.prePointFinishTimeField;
            }
            set {
                this.prePointFinishTimeField = value;
            }
        }
        
        public CommodityCollectionSettings CommodityCollectionSettings {
            get {
                return this.commodityCollectionSettingsField;
            }
            set {
                this.commodityCollectionSettingsField = value;
            }
        }
        
        public DealSettings DealSettings {
            get {
                return this.dealSettingsField;
            }
            set {
                this.dealSettingsField = value;
            }
        }
        
        public MultiplierDefaults MultiplierDefaults {
            get {
                return this.multiplierDefaultsField;
            }
            set {
                this.multiplierDefaultsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("MultiplierCountRanges")]
        public MultiplierCountRanges[] MultiplierCountRanges {
            get {
                return this.multiplierCountRangesField;
            }
            set {
                this.multiplierCountRangesField = value;
            }
        }
        
        public SportsWorldRankingSettings SportsWorldRankingSettings {
            get {
                return this.sportsWorldRankingSettingsField;
            }
            set {
                this.sportsWorldRankingSettingsField = value;
            }
        }
        
        public LeagueSettings LeagueSettings {
            get {
                return this.leagueSettingsField;
            }
            set {
                this.leagueSettingsField = value;
            }
        }
        
        public WaterLevelSettings WaterLevelSettings {
            get {
                return this.waterLevelSettingsField;
            }
            set {
                this.waterLevelSettingsField = value;
            }
        }
        
        public KnightSettings KnightSettings {
            get {
                return this.knightSettingsField;
            }
            set {
                this.knightSettingsField = value;
            }
        }
        
        public EstimateDeliverySettings EstimateDeliverySettings {
            get {
                return this.estimateDeliverySettingsField;
            }
            set {
                this.estimateDeliverySettingsField = value;
            }
        }
        
        public TopTrumpSettings TopTrumpSettings {
            get {
                return this.topTrumpSettingsField;
            }
            set {
                this.topTrumpSettingsField = value;
            }
        }
        
        public PokerSettings PokerSettings {
            get {
                return this.pokerSettingsField;
            }
            set {
                this.pokerSettingsField = value;
            }
        }
        
        public TakeoverOrAllianceSettings TakeoverOrAllianceSettings {
            get {
                return this.takeoverOrAllianceSettingsField;
            }
            set {
                this.takeoverOrAllianceSettingsField = value;
            }
        }
        
        public LoyaltyCardSettings LoyaltyCardSettings {
            get {
                return this.loyaltyCardSettingsField;
            }
            set {
                this.loyaltyCardSettingsField = value;
            }
        }
        
        public CoordinatedItemDeliverySettings CoordinatedItemDeliverySettings {
            get {
                return this.coordinatedItemDeliverySettingsField;
            }
            set {
                this.coordinatedItemDeliverySettingsField = value;
            }
        }
        
        public FoodLevelSettings FoodLevelSettings {
            get {
                return this.foodLevelSettingsField;
            }
            set {
                this.foodLevelSettingsField = value;
            }
        }
        
        public GolfRankingSettings GolfRankingSettings {
            get {
                return this.golfRankingSettingsField;
            }
            set {
                this.golfRankingSettingsField = value;
            }
        }
        
        public BatonRelaySettings BatonRelaySettings {
            get {
                return this.batonRelaySettingsField;
            }
            set {
                this.batonRelaySettingsField = value;
            }
        }
        
        public SnookerSettings SnookerSettings {
            get {
                return this.snookerSettingsField;
            }
            set {
                this.snookerSettingsField = value;
            }
        }
        
        public TimeoutTotalSettings TimeoutTotalSettings {
            get {
                return this.timeoutTotalSettingsField;
            }
            set {
                this.timeoutTotalSettingsField = value;
            }
        }
        
        public TeamSequenceSettings TeamSequenceSettings {
            get {
                return this.teamSequenceSettingsField;
            }
            set {
                this.teamSequenceSettingsField = value;
            }
        }
        
        public ConsultancyChallengeSettings ConsultancyChallengeSettings {
            get {
                return this.consultancyChallengeSettingsField;
            }
            set {
                this.consultancyChallengeSettingsField = value;
            }
        }
        
        public DiseaseSettings DiseaseSettings {
            get {
                return this.diseaseSettingsField;
            }
            set {
                this.diseaseSettingsField = value;
            }
        }
        
        public TimeLimitTotal TimeLimitTotal {
            get {
                return this.timeLimitTotalField;
            }
            set {
                this.timeLimitTotalField = value;
            }
        }
        
        public TimeInsideSettings TimeInsideSettings {
            get {
                return this.timeInsideSettingsField;
            }
            set {
                this.timeInsideSettingsField = value;
            }
        }
        
        public MinecraftSettings MinecraftSettings {
            get {
                return this.minecraftSettingsField;
            }
            set {
                this.minecraftSettingsField = value;
            }
        }
        
        public BuySellSettings BuySellSettings {
            get {
                return this.buySellSettingsField;
            }
            set {
                this.buySellSettingsField = value;
            }
        }
        
        public Connect4Settings Connect4Settings {
            get {
                return this.connect4SettingsField;
            }
            set {
                this.connect4SettingsField = value;
            }
        }
        
        public PhaseSettings PhaseSettings {
            get {
                return this.phaseSettingsField;
            }
            set {
                this.phaseSettingsField = value;
            }
        }
        
        public HorseRacingSettings HorseRacingSettings {
            get {
                return this.horseRacingSettingsField;
            }
            set {
                this.horseRacingSettingsField = value;
            }
        }
        
        public NextEventStartTimeRange NextEventStartTimeRange {
            get {
                return this.nextEventStartTimeRangeField;
            }
            set {
                this.nextEventStartTimeRangeField = value;
            }
        }
        
        public HuntingSettings HuntingSettings {
            get {
                return this.huntingSettingsField;
            }
            set {
                this.huntingSettingsField = value;
            }
        }
        
        public WallSettings WallSettings {
            get {
                return this.wallSettingsField;
            }
            set {
                this.wallSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("JVSettings")]
        public JVSettings[] JVSettings {
            get {
                return this.jVSettingsField;
            }
            set {
                this.jVSettingsField = value;
            }
        }
        
        public SpaceInvadersSettings SpaceInvadersSettings {
            get {
                return this.spaceInvadersSettingsField;
            }
            set {
                this.spaceInvadersSettingsField = value;
            }
        }
        
        public TourDeFranceSettings TourDeFranceSettings {
            get {
                return this.tourDeFranceSettingsField;
            }
            set {
                this.tourDeFranceSettingsField = value;
            }
        }
        
        public SandwichSettings SandwichSettings {
            get {
                return this.sandwichSettingsField;
            }
            set {
                this.sandwichSettingsField = value;
            }
        }
        
        public CarRaceSeriesSettings CarRaceSeriesSettings {
            get {
                return this.carRaceSeriesSettingsField;
            }
            set {
                this.carRaceSeriesSettingsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<bool> TeamResultSheetAppliesOverride {
            get {
                if (this.TeamResultSheetAppliesOverrideForXmlSerialiserSpecified)
                {
                    return new System.Nullable<bool>(this.TeamResultSheetAppliesOverrideForXmlSerialiser);
                }
                return new System.Nullable<bool>();
            }
            set {
                if ((value == null))
                {
                    this.TeamResultSheetAppliesOverrideForXmlSerialiserSpecified = false;
                    return;
                }
                this.TeamResultSheetAppliesOverrideForXmlSerialiser = value.Value;
                this.TeamResultSheetAppliesOverrideForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TeamResultSheetAppliesOverride")]
        public bool TeamResultSheetAppliesOverrideForXmlSerialiser {
            get {
                return this.teamResultSheetAppliesOverrideField;
            }
            set {
                this.teamResultSheetAppliesOverrideField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TeamResultSheetAppliesOverrideForXmlSerialiserSpecified {
            get {
                return this.teamResultSheetAppliesOverrideFieldSpecified;
            }
            set {
                this.teamResultSheetAppliesOverrideFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CreatedByDefault {

        public CreatedByDefault() {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TopTrumpCard {
        
        private TopTrumpCardCategory[] categoryField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Category", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TopTrumpCardCategory[] Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class TopTrumpCardCategory {
        
        private string nameField;
        
        private decimal valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class BonusPenaltyRange {

        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        private decimal fromField;
        private decimal toField;
        private BonusPenaltyRangeApplication perPointField;
        private string descriptionField;

        public BonusPenaltyRange() {
            this.perPointField = BonusPenaltyRangeApplication.Once;
        }
        
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal From {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(BonusPenaltyRangeApplication.Once)]
        public BonusPenaltyRangeApplication PerPoint {
            get {
                return this.perPointField;
            }
            set {
                this.perPointField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class BonusPenaltyTimeOrPoints {
        
        private PointsControl[] pointsControlField;
        
        private TimeControl timeControlField;
        
        private BonusPenaltyTimeOrPointsDisqualify disqualifyField;
        
        private BonusPenaltyTimeOrPointsFail failField;
        
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl[] PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BonusPenaltyTimeOrPointsDisqualify Disqualify {
            get {
                return this.disqualifyField;
            }
            set {
                this.disqualifyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BonusPenaltyTimeOrPointsFail Fail {
            get {
                return this.failField;
            }
            set {
                this.failField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PointsControl {
        
        private int pointsSetNumberField;
        
        private decimal pointsField;
        
        private RevisitType revisitsField;
        
        private decimal multiplierField;
        
        private string customOutputGroupField;

        public PointsControl() {
            this.pointsSetNumberField = 0;
            this.multiplierField = 1M;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RevisitType Revisits {
            get {
                return this.revisitsField;
            }
            set {
                this.revisitsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1")]
        public decimal Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomOutputGroup {
            get {
                return this.customOutputGroupField;
            }
            set {
                this.customOutputGroupField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TimeControl {
        
        private System.DateTime timeField;
        
        private bool isPenaltyField;
        
        private bool allowRevisitField;
        
        private string customOutputGroupField;

        public TimeControl() {
            this.allowRevisitField = false;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time
        {
            get
            {
                return this.timeField.TimeOfDay;
            }
            set
            {
                var tspan = value;
                var negative = false;

                if (tspan < TimeSpan.Zero)
                {
                    tspan = -tspan;
                    negative = true;
                }

                int days = (int) Math.Floor(tspan.TotalDays);

                tspan -= TimeSpan.FromDays(days);

                this.timeField = DateTime.MinValue + tspan;

                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }

                if (negative)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser
        {
            get
            {
                return this.timeField.TimeOfDay.ToString();
            }
            set
            {
                var s = value;
                
                if (!string.IsNullOrEmpty(s) && s.Contains("+"))
                {
                    s = s.Substring(0, s.IndexOf("+"));
                }

                this.timeField = DateTime.MinValue + TimeSpan.Parse(s);
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsPenalty {
            get {
                return this.isPenaltyField;
            }
            set {
                this.isPenaltyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AllowRevisit {
            get {
                return this.allowRevisitField;
            }
            set {
                this.allowRevisitField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomOutputGroup {
            get {
                return this.customOutputGroupField;
            }
            set {
                this.customOutputGroupField = value;
            }
        }
    }
}
