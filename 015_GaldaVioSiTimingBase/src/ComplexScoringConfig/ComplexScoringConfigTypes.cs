namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class AirTravelControl {
        
        private string journeyNameField;
        
        private AirTravelControlType typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string JourneyName {
            get {
                return this.journeyNameField;
            }
            set {
                this.journeyNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AirTravelControlType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BatonRelayLegStartControl {
        
        private string legNumberField;
        
        private bool automaticStartOverrideField;
        
        private bool automaticStartOverrideFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LegNumber {
            get {
                return this.legNumberField;
            }
            set {
                this.legNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool? AutomaticStartOverride {
            get {
                if ((this.AutomaticStartOverrideForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.AutomaticStartOverrideForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.AutomaticStartOverrideForXmlSerialiserSpecified = false;
                }
                else {
                    this.AutomaticStartOverrideForXmlSerialiser = value.Value;
                    this.AutomaticStartOverrideForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("AutomaticStartOverride")]
        public bool AutomaticStartOverrideForXmlSerialiser {
            get {
                return this.automaticStartOverrideField;
            }
            set {
                this.automaticStartOverrideField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutomaticStartOverrideForXmlSerialiserSpecified {
            get {
                return this.automaticStartOverrideFieldSpecified;
            }
            set {
                this.automaticStartOverrideFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BatonRelaySettings {
        
        private bool automaticStartNextLegField;
        
        private bool validateSequenceOtherControlsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AutomaticStartNextLeg {
            get {
                return this.automaticStartNextLegField;
            }
            set {
                this.automaticStartNextLegField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ValidateSequenceOtherControls {
            get {
                return this.validateSequenceOtherControlsField;
            }
            set {
                this.validateSequenceOtherControlsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BiathlonFinishControl {
        
        private int lapControlsField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LapControls {
            get {
                return this.lapControlsField;
            }
            set {
                this.lapControlsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BiathlonMissControl {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BoggleControl {
        
        private string letterField;
        
        private int scoreField;
        
        private bool scoreFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Letter {
            get {
                return this.letterField;
            }
            set {
                this.letterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Score {
            get {
                if ((this.ScoreForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ScoreForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ScoreForXmlSerialiserSpecified = false;
                }
                else {
                    this.ScoreForXmlSerialiser = value.Value;
                    this.ScoreForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Score")]
        public int ScoreForXmlSerialiser {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScoreForXmlSerialiserSpecified {
            get {
                return this.scoreFieldSpecified;
            }
            set {
                this.scoreFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BoggleMultiplierControl {
        
        private BoggleMultiplierType typeField;
        
        private System.TimeSpan? timeLimitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BoggleMultiplierType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField == null ? null : this.timeLimitField.Value.ToString();
            }
            set {
                this.timeLimitField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BoggleSettings {
        
        private string[] allowedWordsField;
        
        private BoggleSettingsBoggleBonus[] boggleBonusesField;
        
        private int pointsSetNumberField;
        
        private BoggleSettingsNumberOfWordsBonus numberOfWordsBonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AllowedWords")]
        public string[] AllowedWords {
            get {
                return this.allowedWordsField;
            }
            set {
                this.allowedWordsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BoggleBonuses")]
        public BoggleSettingsBoggleBonus[] BoggleBonuses {
            get {
                return this.boggleBonusesField;
            }
            set {
                this.boggleBonusesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberOfWordsBonus")]
        public BoggleSettingsNumberOfWordsBonus NumberOfWordsBonus {
            get {
                return this.numberOfWordsBonusField;
            }
            set {
                this.numberOfWordsBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BoggleSettingsBoggleBonus {
        
        private int lettersField;
        
        private TimeControl timeControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Letters {
            get {
                return this.lettersField;
            }
            set {
                this.lettersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BonusPenaltyTimeOrPointsDisqualify {
        
        private string reasonField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BonusPenaltyTimeOrPointsFail {
        
        private string noteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BrainCellControl {
        
        private int brainCellNumberField;
        
        private BrainCellControlType typeField;
        
        private bool useMaxTimeField;
        
        private int cellField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int BrainCellNumber {
            get {
                return this.brainCellNumberField;
            }
            set {
                this.brainCellNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BrainCellControlType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseMaxTime {
            get {
                return this.useMaxTimeField;
            }
            set {
                this.useMaxTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Cell {
            get {
                return this.cellField;
            }
            set {
                this.cellField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CarRaceSeriesRaceControl {
        
        private string circuitNameField;
        
        private CarRaceSeriesRaceControlRaceTime[] raceTimeField;
        
        private decimal fullFeeField;
        
        private decimal reductionTooFewCarsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CircuitName {
            get {
                return this.circuitNameField;
            }
            set {
                this.circuitNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RaceTime")]
        public CarRaceSeriesRaceControlRaceTime[] RaceTime {
            get {
                return this.raceTimeField;
            }
            set {
                this.raceTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal FullFee {
            get {
                return this.fullFeeField;
            }
            set {
                this.fullFeeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ReductionTooFewCars {
            get {
                return this.reductionTooFewCarsField;
            }
            set {
                this.reductionTooFewCarsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CarRaceSeriesRaceControlRaceTime {
        
        private decimal percentageField;
        
        private OpenBand openBandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CarRaceSeriesRaceTeamControl {
        
        private int minOtherRaceTeamsToHaveBeenVisitedFirstField;
        
        private int carsReadyToCollectField;
        
        private int carsReadyAfterNextRaceField;
        
        private decimal fanRevenueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinOtherRaceTeamsToHaveBeenVisitedFirst {
            get {
                return this.minOtherRaceTeamsToHaveBeenVisitedFirstField;
            }
            set {
                this.minOtherRaceTeamsToHaveBeenVisitedFirstField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CarsReadyToCollect {
            get {
                return this.carsReadyToCollectField;
            }
            set {
                this.carsReadyToCollectField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CarsReadyAfterNextRace {
            get {
                return this.carsReadyAfterNextRaceField;
            }
            set {
                this.carsReadyAfterNextRaceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal FanRevenue {
            get {
                return this.fanRevenueField;
            }
            set {
                this.fanRevenueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CarRaceSeriesSettings {
        
        private int initialNumberCarsField;
        
        private int pointsSetNumberField;
        
        private BonusPenaltyRange[] numberRacesField;
        
        private CarRaceSeriesSettingsRaceOrderToNumberCarsRequired[] raceOrderToNumberCarsRequiredField;
        
        private decimal raceFeePercentageIncreasePerExtraCarField;
        
        private CarRaceSeriesSettingsRefuelRequirement refuelRequirementField;
        
        private decimal sponsorshipIncreasePerExtraCarField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InitialNumberCars {
            get {
                return this.initialNumberCarsField;
            }
            set {
                this.initialNumberCarsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberRaces")]
        public BonusPenaltyRange[] NumberRaces {
            get {
                return this.numberRacesField;
            }
            set {
                this.numberRacesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RaceOrderToNumberCarsRequired")]
        public CarRaceSeriesSettingsRaceOrderToNumberCarsRequired[] RaceOrderToNumberCarsRequired {
            get {
                return this.raceOrderToNumberCarsRequiredField;
            }
            set {
                this.raceOrderToNumberCarsRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal RaceFeePercentageIncreasePerExtraCar {
            get {
                return this.raceFeePercentageIncreasePerExtraCarField;
            }
            set {
                this.raceFeePercentageIncreasePerExtraCarField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RefuelRequirement")]
        public CarRaceSeriesSettingsRefuelRequirement RefuelRequirement {
            get {
                return this.refuelRequirementField;
            }
            set {
                this.refuelRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal SponsorshipIncreasePerExtraCar {
            get {
                return this.sponsorshipIncreasePerExtraCarField;
            }
            set {
                this.sponsorshipIncreasePerExtraCarField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CarRaceSeriesSponsorControl {
        
        private string sponsorPointNameField;
        
        private decimal valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SponsorPointName {
            get {
                return this.sponsorPointNameField;
            }
            set {
                this.sponsorPointNameField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ChainControl {
        
        private int groupField;
        
        private int orderField;
        
        private System.TimeSpan bonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Bonus {
            get {
                return this.bonusField;
            }
            set {
                this.bonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Bonus")]
        public string BonusForXmlSerialiser {
            get {
                return this.bonusField.ToString();
            }
            set {
                this.bonusField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ChessControl {
        
        private ChessControlType typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChessControlType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CluedoAccuse {
        
        private int murderNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MurderNumber {
            get {
                return this.murderNumberField;
            }
            set {
                this.murderNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CluedoCloseMurder {
        
        private int murderNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MurderNumber {
            get {
                return this.murderNumberField;
            }
            set {
                this.murderNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CluedoControl {
        
        private int murderNumberField;
        
        private bool canStartMurderField;
        
        private int numberToPunchField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MurderNumber {
            get {
                return this.murderNumberField;
            }
            set {
                this.murderNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CanStartMurder {
            get {
                return this.canStartMurderField;
            }
            set {
                this.canStartMurderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberToPunch {
            get {
                return this.numberToPunchField;
            }
            set {
                this.numberToPunchField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CluedoMurderer {
        
        private int murderNumberField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MurderNumber {
            get {
                return this.murderNumberField;
            }
            set {
                this.murderNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CluedoWarrant {
        
        private int murderNumberField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private SpeedBonus speedBonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MurderNumber {
            get {
                return this.murderNumberField;
            }
            set {
                this.murderNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SpeedBonus")]
        public SpeedBonus SpeedBonus {
            get {
                return this.speedBonusField;
            }
            set {
                this.speedBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CommodityCheckNotGotControl {
        
        private bool perCardField;
        
        private string commodityNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CommodityName {
            get {
                return this.commodityNameField;
            }
            set {
                this.commodityNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CommodityCollectionControl {
        
        private string commodityNameField;
        
        private decimal valueField;
        
        private string groupNameField;
        
        private OpenBand openBandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CommodityName {
            get {
                return this.commodityNameField;
            }
            set {
                this.commodityNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CommodityDeliveryControl {
        
        private CommodityDeliveryControlBand[] commodityDeliveryControlBandField;
        
        private bool perCardField;
        
        private int maximumGroupsField;
        
        private bool maximumGroupsFieldSpecified;
        
        private CommodityDeliveryControlCommodityNothingToDeliver commodityNothingToDeliverField;
        
        private CommodityDeliveryControlCommodityDeliveryByName[] commodityDeliveryByNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CommodityDeliveryControlBand")]
        public CommodityDeliveryControlBand[] CommodityDeliveryControlBand {
            get {
                return this.commodityDeliveryControlBandField;
            }
            set {
                this.commodityDeliveryControlBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MaximumGroups {
            get {
                if ((this.MaximumGroupsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MaximumGroupsForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MaximumGroupsForXmlSerialiserSpecified = false;
                }
                else {
                    this.MaximumGroupsForXmlSerialiser = value.Value;
                    this.MaximumGroupsForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaximumGroups")]
        public int MaximumGroupsForXmlSerialiser {
            get {
                return this.maximumGroupsField;
            }
            set {
                this.maximumGroupsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumGroupsForXmlSerialiserSpecified {
            get {
                return this.maximumGroupsFieldSpecified;
            }
            set {
                this.maximumGroupsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CommodityNothingToDeliver")]
        public CommodityDeliveryControlCommodityNothingToDeliver CommodityNothingToDeliver {
            get {
                return this.commodityNothingToDeliverField;
            }
            set {
                this.commodityNothingToDeliverField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CommodityDeliveryByName")]
        public CommodityDeliveryControlCommodityDeliveryByName[] CommodityDeliveryByName {
            get {
                return this.commodityDeliveryByNameField;
            }
            set {
                this.commodityDeliveryByNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CommodityDeliveryControlBand {
        
        private OpenBand openBandField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CommodityDeliveryControlCommodityDeliveryByName {
        
        private string commodityNameField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CommodityName {
            get {
                return this.commodityNameField;
            }
            set {
                this.commodityNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CompulsorySequence {
        
        private bool alwaysActiveField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AlwaysActive {
            get {
                return this.alwaysActiveField;
            }
            set {
                this.alwaysActiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CompulsorySequenceActive {
        
        private int sequenceSetNumberField;
        
        private string sequenceNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SequenceSetNumber {
            get {
                return this.sequenceSetNumberField;
            }
            set {
                this.sequenceSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SequenceName {
            get {
                return this.sequenceNameField;
            }
            set {
                this.sequenceNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class Connect4HardReset {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConstructionAward {
        
        private TimeControl timeControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConstructionControl {
        
        private string areaField;
        
        private string constructionControlTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Area {
            get {
                return this.areaField;
            }
            set {
                this.areaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConstructionControlType {
            get {
                return this.constructionControlTypeField;
            }
            set {
                this.constructionControlTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConstructionControlsRequired {
        
        private string[] constructionControlTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConstructionControlType")]
        public string[] ConstructionControlType {
            get {
                return this.constructionControlTypeField;
            }
            set {
                this.constructionControlTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConstructionEconomicFactor {
        
        private string areaField;
        
        private PointsBandControls pointsBandControlsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Area {
            get {
                return this.areaField;
            }
            set {
                this.areaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsBandControls")]
        public PointsBandControls PointsBandControls {
            get {
                return this.pointsBandControlsField;
            }
            set {
                this.pointsBandControlsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConstructionProject {
        
        private string nameField;
        
        private string areaField;
        
        private TimeControl timeControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Area {
            get {
                return this.areaField;
            }
            set {
                this.areaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConstructionSettings {
        
        private ConstructionEconomicFactor[] constructionEconomicFactorField;
        
        private ConstructionControlsRequired[] constructionControlsRequiredField;
        
        private int pointsSetNumberForEconomicFactorsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConstructionEconomicFactor")]
        public ConstructionEconomicFactor[] ConstructionEconomicFactor {
            get {
                return this.constructionEconomicFactorField;
            }
            set {
                this.constructionEconomicFactorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConstructionControlsRequired")]
        public ConstructionControlsRequired[] ConstructionControlsRequired {
            get {
                return this.constructionControlsRequiredField;
            }
            set {
                this.constructionControlsRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumberForEconomicFactors {
            get {
                return this.pointsSetNumberForEconomicFactorsField;
            }
            set {
                this.pointsSetNumberForEconomicFactorsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConsultancyChallengeSettings {
        
        private int pointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupCapPoints {
        
        private int pointsSetNumberField;
        
        private decimal capPointsField;
        
        private decimal pointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal CapPoints {
            get {
                return this.capPointsField;
            }
            set {
                this.capPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupControl {
        
        private ControlGroupControlControlGroupTotalPoints controlGroupTotalPointsField;
        
        private string groupNameField;
        
        private SnapControl snapControlField;
        
        private ControlGroupActive controlGroupActiveField;
        
        private ControlGroupNumberOfVisits controlGroupNumberOfVisitsField;
        
        private ControlGroupControlControlGroupNoImmediateRevisit controlGroupNoImmediateRevisitField;
        
        private ControlGroupControlControlGroupLimitVisits controlGroupLimitVisitsField;
        
        private ControlGroupControlControlGroupMaxPointsOnly controlGroupMaxPointsOnlyField;
        
        private ControlGroupControlControlGroupMaxTimeBonusOnly controlGroupMaxTimeBonusOnlyField;
        
        private CompulsoryControl compulsoryControlField;
        
        private ControlGroupCapPoints controlGroupCapPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupTotalPoints")]
        public ControlGroupControlControlGroupTotalPoints ControlGroupTotalPoints {
            get {
                return this.controlGroupTotalPointsField;
            }
            set {
                this.controlGroupTotalPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SnapControl")]
        public SnapControl SnapControl {
            get {
                return this.snapControlField;
            }
            set {
                this.snapControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupActive")]
        public ControlGroupActive ControlGroupActive {
            get {
                return this.controlGroupActiveField;
            }
            set {
                this.controlGroupActiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupNumberOfVisits")]
        public ControlGroupNumberOfVisits ControlGroupNumberOfVisits {
            get {
                return this.controlGroupNumberOfVisitsField;
            }
            set {
                this.controlGroupNumberOfVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupNoImmediateRevisit")]
        public ControlGroupControlControlGroupNoImmediateRevisit ControlGroupNoImmediateRevisit {
            get {
                return this.controlGroupNoImmediateRevisitField;
            }
            set {
                this.controlGroupNoImmediateRevisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupLimitVisits")]
        public ControlGroupControlControlGroupLimitVisits ControlGroupLimitVisits {
            get {
                return this.controlGroupLimitVisitsField;
            }
            set {
                this.controlGroupLimitVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupMaxPointsOnly")]
        public ControlGroupControlControlGroupMaxPointsOnly ControlGroupMaxPointsOnly {
            get {
                return this.controlGroupMaxPointsOnlyField;
            }
            set {
                this.controlGroupMaxPointsOnlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupMaxTimeBonusOnly")]
        public ControlGroupControlControlGroupMaxTimeBonusOnly ControlGroupMaxTimeBonusOnly {
            get {
                return this.controlGroupMaxTimeBonusOnlyField;
            }
            set {
                this.controlGroupMaxTimeBonusOnlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CompulsoryControl")]
        public CompulsoryControl CompulsoryControl {
            get {
                return this.compulsoryControlField;
            }
            set {
                this.compulsoryControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroupCapPoints")]
        public ControlGroupCapPoints ControlGroupCapPoints {
            get {
                return this.controlGroupCapPointsField;
            }
            set {
                this.controlGroupCapPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupNumberOfVisits {
        
        private bool perCardField;
        
        private string manualValueFieldForOpeningCountField;
        
        private NumberOfVisits[] numberOfVisitsField;
        
        private bool applyAtEndField;
        
        private bool printCountOnFooterField;
        
        private bool contiguousVisitsField;
        
        private string noteOnVisitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForOpeningCount {
            get {
                return this.manualValueFieldForOpeningCountField;
            }
            set {
                this.manualValueFieldForOpeningCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberOfVisits")]
        public NumberOfVisits[] NumberOfVisits {
            get {
                return this.numberOfVisitsField;
            }
            set {
                this.numberOfVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ApplyAtEnd {
            get {
                return this.applyAtEndField;
            }
            set {
                this.applyAtEndField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PrintCountOnFooter {
            get {
                return this.printCountOnFooterField;
            }
            set {
                this.printCountOnFooterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ContiguousVisits {
            get {
                return this.contiguousVisitsField;
            }
            set {
                this.contiguousVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoteOnVisit {
            get {
                return this.noteOnVisitField;
            }
            set {
                this.noteOnVisitField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlSetFinishControl {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CoordinatedItemCollectControl {
        
        private string itemNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemName {
            get {
                return this.itemNameField;
            }
            set {
                this.itemNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CoordinatedItemDeliverySettings {
        
        private CoordinatedItemDeliverySettingsGroup[] groupField;
        
        private string snapWordField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Group")]
        public CoordinatedItemDeliverySettingsGroup[] Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SnapWord {
            get {
                return this.snapWordField;
            }
            set {
                this.snapWordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CoordinatedItemDeliverySettingsGroup {
        
        private string[] itemField;
        
        private SnapGroupBand[] snapGroupBandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Item")]
        public string[] Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SnapGroupBand")]
        public SnapGroupBand[] SnapGroupBand {
            get {
                return this.snapGroupBandField;
            }
            set {
                this.snapGroupBandField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CourseTimeLimitSettings {
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private bool bonusForSuccessOnlyField;
        
        private string manualValueTimeLimitOverrideField;
        
        private System.TimeSpan timeLimitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitBonusOrPenalty")]
        public TimeLimitBonusOrPenalty[] TimeLimitBonusOrPenalty {
            get {
                return this.timeLimitBonusOrPenaltyField;
            }
            set {
                this.timeLimitBonusOrPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool BonusForSuccessOnly {
            get {
                return this.bonusForSuccessOnlyField;
            }
            set {
                this.bonusForSuccessOnlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueTimeLimitOverride {
            get {
                return this.manualValueTimeLimitOverrideField;
            }
            set {
                this.manualValueTimeLimitOverrideField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField.ToString();
            }
            set {
                this.timeLimitField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CustomOutputGroup {
        
        private string groupNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class DealBand {
        
        private System.TimeSpan fromField;
        
        private System.TimeSpan toField;
        
        private decimal percentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan From {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("From")]
        public string FromForXmlSerialiser {
            get {
                return this.fromField.ToString();
            }
            set {
                this.fromField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("To")]
        public string ToForXmlSerialiser {
            get {
                return this.toField.ToString();
            }
            set {
                this.toField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class DealControl {
        
        private string groupNameField;
        
        private decimal valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class DicePointControl {
        
        private OpenBand openBandField;
        
        private int valueField;
        
        private bool valueFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Value {
            get {
                if ((this.ValueForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ValueForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ValueForXmlSerialiserSpecified = false;
                }
                else {
                    this.ValueForXmlSerialiser = value.Value;
                    this.ValueForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public int ValueForXmlSerialiser {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueForXmlSerialiserSpecified {
            get {
                return this.valueFieldSpecified;
            }
            set {
                this.valueFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ElectronicEstimateControl {
        
        private int valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EstimateDeliveryDeliveryPointControl {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EstimateDeliveryGoodsPointControl {
        
        private string goodsNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GoodsName {
            get {
                return this.goodsNameField;
            }
            set {
                this.goodsNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EstimateDeliveryPriorityDeliveryControl {
        
        private bool isFinishField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsFinish {
            get {
                return this.isFinishField;
            }
            set {
                this.isFinishField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EstimateDeliveryStartOrFinishControl {
        
        private bool isFinishField;
        
        private string goodsNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsFinish {
            get {
                return this.isFinishField;
            }
            set {
                this.isFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GoodsName {
            get {
                return this.goodsNameField;
            }
            set {
                this.goodsNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EstimateRaceControl {
        
        private int raceNumberField;
        
        private EstimateRaceControlType controlTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RaceNumber {
            get {
                return this.raceNumberField;
            }
            set {
                this.raceNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public EstimateRaceControlType ControlType {
            get {
                return this.controlTypeField;
            }
            set {
                this.controlTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EstimateRaceDeclaration {
        
        private Discipline disciplineField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Discipline")]
        public Discipline Discipline {
            get {
                return this.disciplineField;
            }
            set {
                this.disciplineField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ExportColumnForPublishing {
        
        private string titleOverrideField;
        
        private int printMaxWidthField;
        
        private bool printMaxWidthFieldSpecified;
        
        private GaldaVio.Base.Alignment alignmentOverrideField;
        
        private bool alignmentOverrideFieldSpecified;
        
        private ExportColumnForPublishingExportColumn[] exportColumnField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TitleOverride {
            get {
                return this.titleOverrideField;
            }
            set {
                this.titleOverrideField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? PrintMaxWidth {
            get {
                if ((this.PrintMaxWidthForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.PrintMaxWidthForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.PrintMaxWidthForXmlSerialiserSpecified = false;
                }
                else {
                    this.PrintMaxWidthForXmlSerialiser = value.Value;
                    this.PrintMaxWidthForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PrintMaxWidth")]
        public int PrintMaxWidthForXmlSerialiser {
            get {
                return this.printMaxWidthField;
            }
            set {
                this.printMaxWidthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintMaxWidthForXmlSerialiserSpecified {
            get {
                return this.printMaxWidthFieldSpecified;
            }
            set {
                this.printMaxWidthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GaldaVio.Base.Alignment? AlignmentOverride {
            get {
                if ((this.AlignmentOverrideForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.AlignmentOverrideForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.AlignmentOverrideForXmlSerialiserSpecified = false;
                }
                else {
                    this.AlignmentOverrideForXmlSerialiser = value.Value;
                    this.AlignmentOverrideForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("AlignmentOverride")]
        public GaldaVio.Base.Alignment AlignmentOverrideForXmlSerialiser {
            get {
                return this.alignmentOverrideField;
            }
            set {
                this.alignmentOverrideField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AlignmentOverrideForXmlSerialiserSpecified {
            get {
                return this.alignmentOverrideFieldSpecified;
            }
            set {
                this.alignmentOverrideFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ExportColumn")]
        public ExportColumnForPublishingExportColumn[] ExportColumn {
            get {
                return this.exportColumnField;
            }
            set {
                this.exportColumnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ExportColumnForPublishingExportColumn {
        
        private ExportTypes exportTypesField;
        
        private bool exportTypesFieldSpecified;
        
        private string titleField;
        
        private bool dropIfAllBlankField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ExportTypes? ExportTypes {
            get {
                if ((this.ExportTypesForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ExportTypesForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ExportTypesForXmlSerialiserSpecified = false;
                }
                else {
                    this.ExportTypesForXmlSerialiser = value.Value;
                    this.ExportTypesForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ExportTypes")]
        public ExportTypes ExportTypesForXmlSerialiser {
            get {
                return this.exportTypesField;
            }
            set {
                this.exportTypesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExportTypesForXmlSerialiserSpecified {
            get {
                return this.exportTypesFieldSpecified;
            }
            set {
                this.exportTypesFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DropIfAllBlank {
            get {
                return this.dropIfAllBlankField;
            }
            set {
                this.dropIfAllBlankField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ExportColumnResultDetailExpand {
        
        private string titleField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ExportControlsVisited {
        
        private string delimiterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Delimiter {
            get {
                return this.delimiterField;
            }
            set {
                this.delimiterField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ExtractionCode {
        
        private string codeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FixedRolesSettings {
        
        private string gotRoleAlreadyErrorField;
        
        private FixedRolesSettingsFixedRole[] fixedRoleField;
        
        private string roleAssignedToOtherErrorField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GotRoleAlreadyError {
            get {
                return this.gotRoleAlreadyErrorField;
            }
            set {
                this.gotRoleAlreadyErrorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FixedRole")]
        public FixedRolesSettingsFixedRole[] FixedRole {
            get {
                return this.fixedRoleField;
            }
            set {
                this.fixedRoleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RoleAssignedToOtherError {
            get {
                return this.roleAssignedToOtherErrorField;
            }
            set {
                this.roleAssignedToOtherErrorField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FixedRolesSettingsFixedRole {
        
        private Role roleField;
        
        private int maxNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Role")]
        public Role Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxNumber {
            get {
                return this.maxNumberField;
            }
            set {
                this.maxNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelRestaurantControl {
        
        private int numberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelSettings {
        
        private FoodLevelSettingsPeriod[] periodField;
        
        private FoodLevelSettingsRestaurant[] restaurantField;
        
        private bool permanentCloseWhenOutOfStockField;
        
        private FoodLevelSettingsFood[] foodField;
        
        private int noRevisitSupplierForNumberPeriodsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Period")]
        public FoodLevelSettingsPeriod[] Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Restaurant")]
        public FoodLevelSettingsRestaurant[] Restaurant {
            get {
                return this.restaurantField;
            }
            set {
                this.restaurantField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PermanentCloseWhenOutOfStock {
            get {
                return this.permanentCloseWhenOutOfStockField;
            }
            set {
                this.permanentCloseWhenOutOfStockField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Food")]
        public FoodLevelSettingsFood[] Food {
            get {
                return this.foodField;
            }
            set {
                this.foodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NoRevisitSupplierForNumberPeriods {
            get {
                return this.noRevisitSupplierForNumberPeriodsField;
            }
            set {
                this.noRevisitSupplierForNumberPeriodsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelSettingsFood {
        
        private int numberPeriodsToExpiryField;
        
        private string typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberPeriodsToExpiry {
            get {
                return this.numberPeriodsToExpiryField;
            }
            set {
                this.numberPeriodsToExpiryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelSettingsRestaurant {
        
        private int numberField;
        
        private FoodLevelSettingsRestaurantPeriod[] periodField;
        
        private int maxFoodField;
        
        private string nameField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private string foodField;
        
        private int openingField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Period")]
        public FoodLevelSettingsRestaurantPeriod[] Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxFood {
            get {
                return this.maxFoodField;
            }
            set {
                this.maxFoodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Food {
            get {
                return this.foodField;
            }
            set {
                this.foodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Opening {
            get {
                return this.openingField;
            }
            set {
                this.openingField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelSupplierControl {
        
        private string typeField;
        
        private int changeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Change {
            get {
                return this.changeField;
            }
            set {
                this.changeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class GolfRankingSettings {
        
        private GolfRankingSettingsRound[] roundField;
        
        private int pointsSetNumberField;
        
        private RankingBonus[] rankingBonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Round")]
        public GolfRankingSettingsRound[] Round {
            get {
                return this.roundField;
            }
            set {
                this.roundField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingBonus")]
        public RankingBonus[] RankingBonus {
            get {
                return this.rankingBonusField;
            }
            set {
                this.rankingBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class GolfRankingSettingsRound {
        
        private int roundNumberField;
        
        private int holesField;
        
        private System.TimeSpan? timeLimitField;
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private RankingBonus[] rankingBonusField;
        
        private GolfRankingSettingsRoundIncomplete incompleteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RoundNumber {
            get {
                return this.roundNumberField;
            }
            set {
                this.roundNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Holes {
            get {
                return this.holesField;
            }
            set {
                this.holesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField == null ? null : this.timeLimitField.Value.ToString();
            }
            set {
                this.timeLimitField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitBonusOrPenalty")]
        public TimeLimitBonusOrPenalty[] TimeLimitBonusOrPenalty {
            get {
                return this.timeLimitBonusOrPenaltyField;
            }
            set {
                this.timeLimitBonusOrPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingBonus")]
        public RankingBonus[] RankingBonus {
            get {
                return this.rankingBonusField;
            }
            set {
                this.rankingBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Incomplete")]
        public GolfRankingSettingsRoundIncomplete Incomplete {
            get {
                return this.incompleteField;
            }
            set {
                this.incompleteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class GolfRoundStartFinishControl {
        
        private bool isFinishField;
        
        private int roundNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsFinish {
            get {
                return this.isFinishField;
            }
            set {
                this.isFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RoundNumber {
            get {
                return this.roundNumberField;
            }
            set {
                this.roundNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingHorseControl {
        
        private int numberField;
        
        private bool numberFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Number {
            get {
                if ((this.NumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.NumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.NumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.NumberForXmlSerialiser = value.Value;
                    this.NumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Number")]
        public int NumberForXmlSerialiser {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberForXmlSerialiserSpecified {
            get {
                return this.numberFieldSpecified;
            }
            set {
                this.numberFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingJockeyControl {
        
        private decimal formMultiplierField;
        
        private bool formMultiplierFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? FormMultiplier {
            get {
                if ((this.FormMultiplierForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.FormMultiplierForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.FormMultiplierForXmlSerialiserSpecified = false;
                }
                else {
                    this.FormMultiplierForXmlSerialiser = value.Value;
                    this.FormMultiplierForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FormMultiplier")]
        public decimal FormMultiplierForXmlSerialiser {
            get {
                return this.formMultiplierField;
            }
            set {
                this.formMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FormMultiplierForXmlSerialiserSpecified {
            get {
                return this.formMultiplierFieldSpecified;
            }
            set {
                this.formMultiplierFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingNutritionControl {
        
        private int numberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingRaceControl {
        
        private int numberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettings {
        
        private HorseRacingSettingsHorse[] horseField;
        
        private HorseRacingSettingsRace[] raceField;
        
        private string formFormatField;
        
        private decimal defaultJockeyFormMultiplierField;
        
        private bool defaultJockeyFormMultiplierFieldSpecified;
        
        private decimal defaultTrainerFormMultiplierField;
        
        private bool defaultTrainerFormMultiplierFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Horse")]
        public HorseRacingSettingsHorse[] Horse {
            get {
                return this.horseField;
            }
            set {
                this.horseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Race")]
        public HorseRacingSettingsRace[] Race {
            get {
                return this.raceField;
            }
            set {
                this.raceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FormFormat {
            get {
                return this.formFormatField;
            }
            set {
                this.formFormatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? DefaultJockeyFormMultiplier {
            get {
                if ((this.DefaultJockeyFormMultiplierForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.DefaultJockeyFormMultiplierForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.DefaultJockeyFormMultiplierForXmlSerialiserSpecified = false;
                }
                else {
                    this.DefaultJockeyFormMultiplierForXmlSerialiser = value.Value;
                    this.DefaultJockeyFormMultiplierForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("DefaultJockeyFormMultiplier")]
        public decimal DefaultJockeyFormMultiplierForXmlSerialiser {
            get {
                return this.defaultJockeyFormMultiplierField;
            }
            set {
                this.defaultJockeyFormMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultJockeyFormMultiplierForXmlSerialiserSpecified {
            get {
                return this.defaultJockeyFormMultiplierFieldSpecified;
            }
            set {
                this.defaultJockeyFormMultiplierFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? DefaultTrainerFormMultiplier {
            get {
                if ((this.DefaultTrainerFormMultiplierForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.DefaultTrainerFormMultiplierForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.DefaultTrainerFormMultiplierForXmlSerialiserSpecified = false;
                }
                else {
                    this.DefaultTrainerFormMultiplierForXmlSerialiser = value.Value;
                    this.DefaultTrainerFormMultiplierForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("DefaultTrainerFormMultiplier")]
        public decimal DefaultTrainerFormMultiplierForXmlSerialiser {
            get {
                return this.defaultTrainerFormMultiplierField;
            }
            set {
                this.defaultTrainerFormMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultTrainerFormMultiplierForXmlSerialiserSpecified {
            get {
                return this.defaultTrainerFormMultiplierFieldSpecified;
            }
            set {
                this.defaultTrainerFormMultiplierFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsHorse {
        
        private int numberField;
        
        private decimal formField;
        
        private HorseRacingSettingsHorseNutrition[] nutritionField;
        
        private HorseRacingSettingsHorseRace[] raceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Form {
            get {
                return this.formField;
            }
            set {
                this.formField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Nutrition")]
        public HorseRacingSettingsHorseNutrition[] Nutrition {
            get {
                return this.nutritionField;
            }
            set {
                this.nutritionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Race")]
        public HorseRacingSettingsHorseRace[] Race {
            get {
                return this.raceField;
            }
            set {
                this.raceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsHorseRace {
        
        private int numberField;
        
        private decimal formMultiplierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal FormMultiplier {
            get {
                return this.formMultiplierField;
            }
            set {
                this.formMultiplierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRace {
        
        private int numberField;
        
        private HorseRacingSettingsRaceVirtualOppostion virtualOppostionField;
        
        private HorseRacingSettingsRaceOtherTeams otherTeamsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VirtualOppostion")]
        public HorseRacingSettingsRaceVirtualOppostion VirtualOppostion {
            get {
                return this.virtualOppostionField;
            }
            set {
                this.virtualOppostionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OtherTeams")]
        public HorseRacingSettingsRaceOtherTeams OtherTeams {
            get {
                return this.otherTeamsField;
            }
            set {
                this.otherTeamsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRaceVirtualOppostionNutritionToGuaranteeWinNutrition {
        
        private int numberField;
        
        private int quantityField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingTrainerControl {
        
        private decimal formMultiplierField;
        
        private bool formMultiplierFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? FormMultiplier {
            get {
                if ((this.FormMultiplierForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.FormMultiplierForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.FormMultiplierForXmlSerialiserSpecified = false;
                }
                else {
                    this.FormMultiplierForXmlSerialiser = value.Value;
                    this.FormMultiplierForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FormMultiplier")]
        public decimal FormMultiplierForXmlSerialiser {
            get {
                return this.formMultiplierField;
            }
            set {
                this.formMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FormMultiplierForXmlSerialiserSpecified {
            get {
                return this.formMultiplierFieldSpecified;
            }
            set {
                this.formMultiplierFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HuntingControl {
        
        private bool isStartField;
        
        private int huntNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsStart {
            get {
                return this.isStartField;
            }
            set {
                this.isStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HuntNumber {
            get {
                return this.huntNumberField;
            }
            set {
                this.huntNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HuntingSettings {
        
        private HuntingSettingsPrey[] preyField;
        
        private HuntingSettingsMinTimeBetweenHunts minTimeBetweenHuntsField;
        
        private System.TimeSpan increaseInFindingTimePerSubsequentHuntField;
        
        private double hunterSkillGreaterMultiplierField;
        
        private double hunterSkillLessMultiplierField;
        
        private double healthPerSecondCorrectWeaponField;
        
        private double healthPerSecondDefaultField;
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Prey")]
        public HuntingSettingsPrey[] Prey {
            get {
                return this.preyField;
            }
            set {
                this.preyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MinTimeBetweenHunts")]
        public HuntingSettingsMinTimeBetweenHunts MinTimeBetweenHunts {
            get {
                return this.minTimeBetweenHuntsField;
            }
            set {
                this.minTimeBetweenHuntsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan IncreaseInFindingTimePerSubsequentHunt {
            get {
                return this.increaseInFindingTimePerSubsequentHuntField;
            }
            set {
                this.increaseInFindingTimePerSubsequentHuntField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("IncreaseInFindingTimePerSubsequentHunt")]
        public string IncreaseInFindingTimePerSubsequentHuntForXmlSerialiser {
            get {
                return this.increaseInFindingTimePerSubsequentHuntField.ToString();
            }
            set {
                this.increaseInFindingTimePerSubsequentHuntField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HunterSkillGreaterMultiplier {
            get {
                return this.hunterSkillGreaterMultiplierField;
            }
            set {
                this.hunterSkillGreaterMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HunterSkillLessMultiplier {
            get {
                return this.hunterSkillLessMultiplierField;
            }
            set {
                this.hunterSkillLessMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HealthPerSecondCorrectWeapon {
            get {
                return this.healthPerSecondCorrectWeaponField;
            }
            set {
                this.healthPerSecondCorrectWeaponField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HealthPerSecondDefault {
            get {
                return this.healthPerSecondDefaultField;
            }
            set {
                this.healthPerSecondDefaultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitBonusOrPenalty")]
        public TimeLimitBonusOrPenalty[] TimeLimitBonusOrPenalty {
            get {
                return this.timeLimitBonusOrPenaltyField;
            }
            set {
                this.timeLimitBonusOrPenaltyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HuntingSettingsPrey {
        
        private int huntNumberField;
        
        private System.TimeSpan findingTimeField;
        
        private int skillField;
        
        private HuntingWeaponControl[] huntingWeaponControlField;
        
        private double healthField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HuntNumber {
            get {
                return this.huntNumberField;
            }
            set {
                this.huntNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan FindingTime {
            get {
                return this.findingTimeField;
            }
            set {
                this.findingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FindingTime")]
        public string FindingTimeForXmlSerialiser {
            get {
                return this.findingTimeField.ToString();
            }
            set {
                this.findingTimeField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Skill {
            get {
                return this.skillField;
            }
            set {
                this.skillField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HuntingWeaponControl")]
        public HuntingWeaponControl[] HuntingWeaponControl {
            get {
                return this.huntingWeaponControlField;
            }
            set {
                this.huntingWeaponControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Health {
            get {
                return this.healthField;
            }
            set {
                this.healthField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HuntingSkillControl {
        
        private int levelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HuntingWeaponControl {
        
        private string weaponNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WeaponName {
            get {
                return this.weaponNameField;
            }
            set {
                this.weaponNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class KeyChestKey {
        
        private int keyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class KeyChestUnlockRequired {
        
        private string labelForNotUnlockedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LabelForNotUnlocked {
            get {
                return this.labelForNotUnlockedField;
            }
            set {
                this.labelForNotUnlockedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class KnightCityPoint {
        
        private KnightCityPointDeaths[] deathsField;
        
        private string typeField;
        
        private int initialPopulationField;
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Deaths")]
        public KnightCityPointDeaths[] Deaths {
            get {
                return this.deathsField;
            }
            set {
                this.deathsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InitialPopulation {
            get {
                return this.initialPopulationField;
            }
            set {
                this.initialPopulationField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class KnightCityPointDeaths {
        
        private OpenBand openBandField;
        
        private int percentLostField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PercentLost {
            get {
                return this.percentLostField;
            }
            set {
                this.percentLostField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class KnightPoint {
        
        private string knightNameField;
        
        private KnightSkill[] knightSkillField;
        
        private string trainingPointNameField;
        
        private bool mimicPreviousKnightField;
        
        private bool isTrainingPointField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string KnightName {
            get {
                return this.knightNameField;
            }
            set {
                this.knightNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("KnightSkill")]
        public KnightSkill[] KnightSkill {
            get {
                return this.knightSkillField;
            }
            set {
                this.knightSkillField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TrainingPointName {
            get {
                return this.trainingPointNameField;
            }
            set {
                this.trainingPointNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MimicPreviousKnight {
            get {
                return this.mimicPreviousKnightField;
            }
            set {
                this.mimicPreviousKnightField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsTrainingPoint {
            get {
                return this.isTrainingPointField;
            }
            set {
                this.isTrainingPointField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class KnightProvisionPoint {
        
        private int numberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class KnightSkill {
        
        private string typeField;
        
        private int percentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapControl {
        
        private int lapSettingsNumberField;
        
        private int forceToCourseNumberField;
        
        private bool forceToCourseNumberFieldSpecified;
        
        private LapControlType typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LapSettingsNumber {
            get {
                return this.lapSettingsNumberField;
            }
            set {
                this.lapSettingsNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? ForceToCourseNumber {
            get {
                if ((this.ForceToCourseNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ForceToCourseNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ForceToCourseNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.ForceToCourseNumberForXmlSerialiser = value.Value;
                    this.ForceToCourseNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ForceToCourseNumber")]
        public int ForceToCourseNumberForXmlSerialiser {
            get {
                return this.forceToCourseNumberField;
            }
            set {
                this.forceToCourseNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForceToCourseNumberForXmlSerialiserSpecified {
            get {
                return this.forceToCourseNumberFieldSpecified;
            }
            set {
                this.forceToCourseNumberFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LapControlType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCount {
        
        private bool isMaxField;
        
        private int numLapsField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsMax {
            get {
                return this.isMaxField;
            }
            set {
                this.isMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumLaps {
            get {
                return this.numLapsField;
            }
            set {
                this.numLapsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourse {
        
        private int numCourseControlsField;
        
        private string lapNameField;
        
        private int courseNumberField;
        
        private LapCourseLapStartedButNotComplete lapStartedButNotCompleteField;
        
        private LapCourseLapFinishedButNotComplete lapFinishedButNotCompleteField;
        
        private LapCourseLapMustDoOneEachBeforeSecondLaps lapMustDoOneEachBeforeSecondLapsField;
        
        private LapCount[] lapCountField;
        
        private string lapsNameField;
        
        private LapCourseLapComplete lapCompleteField;
        
        private LapCourseLapEstimateSettings lapEstimateSettingsField;
        
        private LapCourseLapFastestLapRanking lapFastestLapRankingField;
        
        private LapCourseLapAllCompleteOneLap lapAllCompleteOneLapField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumCourseControls {
            get {
                return this.numCourseControlsField;
            }
            set {
                this.numCourseControlsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LapName {
            get {
                return this.lapNameField;
            }
            set {
                this.lapNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CourseNumber {
            get {
                return this.courseNumberField;
            }
            set {
                this.courseNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapStartedButNotComplete")]
        public LapCourseLapStartedButNotComplete LapStartedButNotComplete {
            get {
                return this.lapStartedButNotCompleteField;
            }
            set {
                this.lapStartedButNotCompleteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapFinishedButNotComplete")]
        public LapCourseLapFinishedButNotComplete LapFinishedButNotComplete {
            get {
                return this.lapFinishedButNotCompleteField;
            }
            set {
                this.lapFinishedButNotCompleteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapMustDoOneEachBeforeSecondLaps")]
        public LapCourseLapMustDoOneEachBeforeSecondLaps LapMustDoOneEachBeforeSecondLaps {
            get {
                return this.lapMustDoOneEachBeforeSecondLapsField;
            }
            set {
                this.lapMustDoOneEachBeforeSecondLapsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapCount")]
        public LapCount[] LapCount {
            get {
                return this.lapCountField;
            }
            set {
                this.lapCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LapsName {
            get {
                return this.lapsNameField;
            }
            set {
                this.lapsNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapComplete")]
        public LapCourseLapComplete LapComplete {
            get {
                return this.lapCompleteField;
            }
            set {
                this.lapCompleteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapEstimateSettings")]
        public LapCourseLapEstimateSettings LapEstimateSettings {
            get {
                return this.lapEstimateSettingsField;
            }
            set {
                this.lapEstimateSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapFastestLapRanking")]
        public LapCourseLapFastestLapRanking LapFastestLapRanking {
            get {
                return this.lapFastestLapRankingField;
            }
            set {
                this.lapFastestLapRankingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapAllCompleteOneLap")]
        public LapCourseLapAllCompleteOneLap LapAllCompleteOneLap {
            get {
                return this.lapAllCompleteOneLapField;
            }
            set {
                this.lapAllCompleteOneLapField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapSettings {
        
        private int lapSettingsNumberField;
        
        private bool perCardField;
        
        private LapStartType startTypeField;
        
        private bool displayLapTimeField;
        
        private LapCourse[] lapCourseField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LapSettingsNumber {
            get {
                return this.lapSettingsNumberField;
            }
            set {
                this.lapSettingsNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LapStartType StartType {
            get {
                return this.startTypeField;
            }
            set {
                this.startTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DisplayLapTime {
            get {
                return this.displayLapTimeField;
            }
            set {
                this.displayLapTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LapCourse")]
        public LapCourse[] LapCourse {
            get {
                return this.lapCourseField;
            }
            set {
                this.lapCourseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LeagueControl {
        
        private string divisionNameField;
        
        private string fixtureField;
        
        private string winPointNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DivisionName {
            get {
                return this.divisionNameField;
            }
            set {
                this.divisionNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fixture {
            get {
                return this.fixtureField;
            }
            set {
                this.fixtureField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WinPointName {
            get {
                return this.winPointNameField;
            }
            set {
                this.winPointNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LeagueLevel {
        
        private RalriTroSettings ralriTroSettingsField;
        
        private string nameField;
        
        private decimal promotionPointsField;
        
        private bool promotionPointsFieldSpecified;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private System.TimeSpan? bonusPerPointField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RalriTroSettings")]
        public RalriTroSettings RalriTroSettings {
            get {
                return this.ralriTroSettingsField;
            }
            set {
                this.ralriTroSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PromotionPoints {
            get {
                if ((this.PromotionPointsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.PromotionPointsForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.PromotionPointsForXmlSerialiserSpecified = false;
                }
                else {
                    this.PromotionPointsForXmlSerialiser = value.Value;
                    this.PromotionPointsForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PromotionPoints")]
        public decimal PromotionPointsForXmlSerialiser {
            get {
                return this.promotionPointsField;
            }
            set {
                this.promotionPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PromotionPointsForXmlSerialiserSpecified {
            get {
                return this.promotionPointsFieldSpecified;
            }
            set {
                this.promotionPointsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? BonusPerPoint {
            get {
                return this.bonusPerPointField;
            }
            set {
                this.bonusPerPointField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("BonusPerPoint")]
        public string BonusPerPointForXmlSerialiser {
            get {
                return this.bonusPerPointField == null ? null : this.bonusPerPointField.Value.ToString();
            }
            set {
                this.bonusPerPointField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LeaguePromotionControl {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LeagueSettings {
        
        private LeagueSettingsLeague[] leagueField;
        
        private int winPointsField;
        
        private int drawPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("League")]
        public LeagueSettingsLeague[] League {
            get {
                return this.leagueField;
            }
            set {
                this.leagueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WinPoints {
            get {
                return this.winPointsField;
            }
            set {
                this.winPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DrawPoints {
            get {
                return this.drawPointsField;
            }
            set {
                this.drawPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LeagueWinControl {
        
        private string nameField;
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LoseAllBonusPoints {
        
        private bool loseBonusFromInsideTimeLimitOnlyField;
        
        private int pointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool LoseBonusFromInsideTimeLimitOnly {
            get {
                return this.loseBonusFromInsideTimeLimitOnlyField;
            }
            set {
                this.loseBonusFromInsideTimeLimitOnlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LoyaltyCardAccuireCollectible {
        
        private string collectibleNameField;
        
        private LoyaltyCardAccuireCollectibleCostPerTier[] costPerTierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CollectibleName {
            get {
                return this.collectibleNameField;
            }
            set {
                this.collectibleNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CostPerTier")]
        public LoyaltyCardAccuireCollectibleCostPerTier[] CostPerTier {
            get {
                return this.costPerTierField;
            }
            set {
                this.costPerTierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LoyaltyCardAccuireCollectibleCostPerTier {
        
        private string tierNameField;
        
        private int costField;
        
        private bool costFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TierName {
            get {
                return this.tierNameField;
            }
            set {
                this.tierNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Cost {
            get {
                if ((this.CostForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.CostForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.CostForXmlSerialiserSpecified = false;
                }
                else {
                    this.CostForXmlSerialiser = value.Value;
                    this.CostForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Cost")]
        public int CostForXmlSerialiser {
            get {
                return this.costField;
            }
            set {
                this.costField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostForXmlSerialiserSpecified {
            get {
                return this.costFieldSpecified;
            }
            set {
                this.costFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LoyaltyCardControl {
        
        private int locationField;
        
        private int pointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LoyaltyCardSettings {
        
        private LoyaltyCardSettingsTier[] tierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Tier")]
        public LoyaltyCardSettingsTier[] Tier {
            get {
                return this.tierField;
            }
            set {
                this.tierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LunchBreakControl {
        
        private bool isStartField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsStart {
            get {
                return this.isStartField;
            }
            set {
                this.isStartField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ManualMarkingSpeedBonusControl {
        
        private string manualValueNameField;
        
        private int multiplierNumberField;
        
        private bool multiplierNumberFieldSpecified;
        
        private TimeBandControl[] timeBandControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueName {
            get {
                return this.manualValueNameField;
            }
            set {
                this.manualValueNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MultiplierNumber {
            get {
                if ((this.MultiplierNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MultiplierNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MultiplierNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.MultiplierNumberForXmlSerialiser = value.Value;
                    this.MultiplierNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MultiplierNumber")]
        public int MultiplierNumberForXmlSerialiser {
            get {
                return this.multiplierNumberField;
            }
            set {
                this.multiplierNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierNumberForXmlSerialiserSpecified {
            get {
                return this.multiplierNumberFieldSpecified;
            }
            set {
                this.multiplierNumberFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl {
            get {
                return this.timeBandControlField;
            }
            set {
                this.timeBandControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ManualPointsControl {
        
        private bool allowRevisitField;
        
        private int pointsSetNumberField;
        
        private string manualValueFieldForPointsField;
        
        private decimal multiplierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowRevisit {
            get {
                return this.allowRevisitField;
            }
            set {
                this.allowRevisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForPoints {
            get {
                return this.manualValueFieldForPointsField;
            }
            set {
                this.manualValueFieldForPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ManualTimeControl {
        
        private bool allowRevisitField;
        
        private string manualValueFieldForTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowRevisit {
            get {
                return this.allowRevisitField;
            }
            set {
                this.allowRevisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForTime {
            get {
                return this.manualValueFieldForTimeField;
            }
            set {
                this.manualValueFieldForTimeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ManualValueField {
        
        private bool printOnHeaderField;
        
        private string nameField;
        
        private ManualValueValidation validationField;
        
        private string[] manualValueChoiceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PrintOnHeader {
            get {
                return this.printOnHeaderField;
            }
            set {
                this.printOnHeaderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ManualValueValidation Validation {
            get {
                return this.validationField;
            }
            set {
                this.validationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DoNotImportOnFile { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AutoImportFromPreviousEvent { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ManualValueChoice")]
        public string[] ManualValueChoice {
            get {
                return this.manualValueChoiceField;
            }
            set {
                this.manualValueChoiceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ManualValueRankingPoints {
        
        private string manualValueNameField;
        
        private RankingPoints rankingPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueName {
            get {
                return this.manualValueNameField;
            }
            set {
                this.manualValueNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingPoints")]
        public RankingPoints RankingPoints {
            get {
                return this.rankingPointsField;
            }
            set {
                this.rankingPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MapControl {
        
        private string mapNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MapName {
            get {
                return this.mapNameField;
            }
            set {
                this.mapNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionCompletedBonusControl {
        
        /// <remarks/>
        public MissionCompletedBonusControl() {
            this.mustBeDoneBeforeAnotherMissionStartsField = false;
        }
        
        private MissionBonus missionBonusField;
        
        private int missionNumberField;
        
        private string noteField;
        
        private bool mustBeDoneBeforeAnotherMissionStartsField;
        
        /// <remarks/>
        public MissionBonus MissionBonus {
            get {
                return this.missionBonusField;
            }
            set {
                this.missionBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MustBeDoneBeforeAnotherMissionStarts {
            get {
                return this.mustBeDoneBeforeAnotherMissionStartsField;
            }
            set {
                this.mustBeDoneBeforeAnotherMissionStartsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionFinish {
        
        private int missionNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionFinishControl {
        
        private int missionNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionPoint {
        
        private string nameField;
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionPointControl {
        
        private MissionPoint missionPointField;
        
        /// <remarks/>
        public MissionPoint MissionPoint {
            get {
                return this.missionPointField;
            }
            set {
                this.missionPointField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionSettings {
        
        /// <remarks/>
        public MissionSettings() {
            this.allowReattemptMissionsField = true;
        }
        
        private MissionSettingsMission[] missionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Mission")]
        public MissionSettingsMission[] Mission {
            get {
                return this.missionField;
            }
            set {
                this.missionField = value;
            }
        }
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private bool allowReattemptMissionsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AllowReattemptMissions {
            get {
                return this.allowReattemptMissionsField;
            }
            set {
                this.allowReattemptMissionsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionSettingsMission {
        
        private int missionNumberField;
        
        private bool startAutomaticallyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StartAutomatically {
            get {
                return this.startAutomaticallyField;
            }
            set {
                this.startAutomaticallyField = value;
            }
        }
        
        private MissionSettingsMissionMissionStart missionStartField;
        
        private MissionSettingsMissionMissionPointRequired[] missionPointRequiredField;
        
        private MissionSettingsMissionMissionPointsInOrder missionPointsInOrderField;
        
        private MissionSettingsMissionComplete completeField;
        
        private OpenBand[] openBandField;
        
        private string missionNameField;
        
        /// <remarks/>
        public MissionSettingsMissionMissionStart MissionStart {
            get {
                return this.missionStartField;
            }
            set {
                this.missionStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MissionPointRequired")]
        public MissionSettingsMissionMissionPointRequired[] MissionPointRequired {
            get {
                return this.missionPointRequiredField;
            }
            set {
                this.missionPointRequiredField = value;
            }
        }
        
        /// <remarks/>
        public MissionSettingsMissionMissionPointsInOrder MissionPointsInOrder {
            get {
                return this.missionPointsInOrderField;
            }
            set {
                this.missionPointsInOrderField = value;
            }
        }
        
        /// <remarks/>
        public MissionSettingsMissionComplete Complete {
            get {
                return this.completeField;
            }
            set {
                this.completeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand[] OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MissionName {
            get {
                return this.missionNameField;
            }
            set {
                this.missionNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionStartControl {
        
        private int missionNumberField;
        
        private bool dummyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Dummy {
            get {
                return this.dummyField;
            }
            set {
                this.dummyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionSettingsMissionMissionStart {
        
        private MissionNumberPunchedBonus missionNumberPunchedBonusField;
        
        /// <remarks/>
        public MissionNumberPunchedBonus MissionNumberPunchedBonus {
            get {
                return this.missionNumberPunchedBonusField;
            }
            set {
                this.missionNumberPunchedBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionSettingsMissionMissionPointRequired {
        
        private MissionPoint missionPointField;
        
        private MissionNumberPunchedBonus missionNumberPunchedBonusField;
        
        private string noteField;
        
        /// <remarks/>
        public MissionPoint MissionPoint {
            get {
                return this.missionPointField;
            }
            set {
                this.missionPointField = value;
            }
        }
        
        /// <remarks/>
        public MissionNumberPunchedBonus MissionNumberPunchedBonus {
            get {
                return this.missionNumberPunchedBonusField;
            }
            set {
                this.missionNumberPunchedBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionSettingsMissionMissionPointsInOrder {
        
        private MissionBonus missionBonusField;
        
        /// <remarks/>
        public MissionBonus MissionBonus {
            get {
                return this.missionBonusField;
            }
            set {
                this.missionBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionSettingsMissionComplete {
        
        private MissionBonus missionBonusField;
        
        /// <remarks/>
        public MissionBonus MissionBonus {
            get {
                return this.missionBonusField;
            }
            set {
                this.missionBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionNumberPunchedBonus {
        
        private MissionBonus missionBonusField;
        
        private int numberPunchedField;
        
        /// <remarks/>
        public MissionBonus MissionBonus {
            get {
                return this.missionBonusField;
            }
            set {
                this.missionBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberPunched {
            get {
                return this.numberPunchedField;
            }
            set {
                this.numberPunchedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionBonus {
        
        private MissionBonusDummyStart dummyStartField;
        
        private MissionBonusCorrectStart correctStartField;
        
        /// <remarks/>
        public MissionBonusDummyStart DummyStart {
            get {
                return this.dummyStartField;
            }
            set {
                this.dummyStartField = value;
            }
        }
        
        /// <remarks/>
        public MissionBonusCorrectStart CorrectStart {
            get {
                return this.correctStartField;
            }
            set {
                this.correctStartField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionBonusDummyStart {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MissionBonusCorrectStart {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiplierControl {
        
        private int multiplierNumberField;
        
        private decimal multiplierValueField;
        
        private bool isAddtionalField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierNumber {
            get {
                return this.multiplierNumberField;
            }
            set {
                this.multiplierNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal MultiplierValue {
            get {
                return this.multiplierValueField;
            }
            set {
                this.multiplierValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsAddtional {
            get {
                return this.isAddtionalField;
            }
            set {
                this.isAddtionalField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiplierCountControl {
        
        private int multiplierNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierNumber {
            get {
                return this.multiplierNumberField;
            }
            set {
                this.multiplierNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiplierCountRanges {
        
        private int multiplierNumberField;
        
        private MultiplierCountRange[] multiplierCountRangeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierNumber {
            get {
                return this.multiplierNumberField;
            }
            set {
                this.multiplierNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MultiplierCountRange")]
        public MultiplierCountRange[] MultiplierCountRange {
            get {
                return this.multiplierCountRangeField;
            }
            set {
                this.multiplierCountRangeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiplierDefaults {
        
        private MultiplierControl[] multiplierControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MultiplierControl")]
        public MultiplierControl[] MultiplierControl {
            get {
                return this.multiplierControlField;
            }
            set {
                this.multiplierControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiplierTimeBandTimeSet {
        
        private int timeSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TimeSetNumber {
            get {
                return this.timeSetNumberField;
            }
            set {
                this.timeSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiplierTimeBands {
        
        private int timeSetNumberField;
        
        private bool timeSetNumberFieldSpecified;
        
        private MultiplierTimeBandsMultiplierTimeBand[] multiplierTimeBandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? TimeSetNumber {
            get {
                if ((this.TimeSetNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.TimeSetNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.TimeSetNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.TimeSetNumberForXmlSerialiser = value.Value;
                    this.TimeSetNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeSetNumber")]
        public int TimeSetNumberForXmlSerialiser {
            get {
                return this.timeSetNumberField;
            }
            set {
                this.timeSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeSetNumberForXmlSerialiserSpecified {
            get {
                return this.timeSetNumberFieldSpecified;
            }
            set {
                this.timeSetNumberFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MultiplierTimeBand")]
        public MultiplierTimeBandsMultiplierTimeBand[] MultiplierTimeBand {
            get {
                return this.multiplierTimeBandField;
            }
            set {
                this.multiplierTimeBandField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class NextEventStartTimeRange {
        
        private System.TimeSpan earliestAfterFinishField;
        
        private System.TimeSpan latestAfterFinishField;
        
        private string labelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan EarliestAfterFinish {
            get {
                return this.earliestAfterFinishField;
            }
            set {
                this.earliestAfterFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("EarliestAfterFinish")]
        public string EarliestAfterFinishForXmlSerialiser {
            get {
                return this.earliestAfterFinishField.ToString();
            }
            set {
                this.earliestAfterFinishField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan LatestAfterFinish {
            get {
                return this.latestAfterFinishField;
            }
            set {
                this.latestAfterFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("LatestAfterFinish")]
        public string LatestAfterFinishForXmlSerialiser {
            get {
                return this.latestAfterFinishField.ToString();
            }
            set {
                this.latestAfterFinishField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class NoRevisitForTime {
        
        private System.TimeSpan timeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.ToString();
            }
            set {
                this.timeField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class NumberControlGroupsVisited {
        
        private NumberOfVisits[] numberOfVisitsField;
        
        private string nameField;
        
        private NumberControlGroupsVisitedControlGroup[] controlGroupField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberOfVisits")]
        public NumberOfVisits[] NumberOfVisits {
            get {
                return this.numberOfVisitsField;
            }
            set {
                this.numberOfVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlGroup")]
        public NumberControlGroupsVisitedControlGroup[] ControlGroup {
            get {
                return this.controlGroupField;
            }
            set {
                this.controlGroupField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class NumberControlGroupsVisitedControlGroup {
        
        private string groupNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class NumberPunchedBonusPenalty {
        
        private int itemField;
        
        private ItemChoiceType itemElementNameField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberNotPunched", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("NumberPunched", typeof(int))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public int Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OilPumpingAquireInfrastructureControl {
        
        private bool oilPumpField;
        
        private bool compoundField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OilPump {
            get {
                return this.oilPumpField;
            }
            set {
                this.oilPumpField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Compound {
            get {
                return this.compoundField;
            }
            set {
                this.compoundField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OilPumpingChangeProductionLevelControl {
        
        private PrePointRequired[] prePointRequiredField;
        
        private int changeProductionNumberField;
        
        private int changeInPercentageField;
        
        private bool changeInPercentageFieldSpecified;
        
        private int changeInPercentageSecondVisitField;
        
        private bool changeInPercentageSecondVisitFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePointRequired")]
        public PrePointRequired[] PrePointRequired {
            get {
                return this.prePointRequiredField;
            }
            set {
                this.prePointRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ChangeProductionNumber {
            get {
                return this.changeProductionNumberField;
            }
            set {
                this.changeProductionNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? ChangeInPercentage {
            get {
                if ((this.ChangeInPercentageForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ChangeInPercentageForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ChangeInPercentageForXmlSerialiserSpecified = false;
                }
                else {
                    this.ChangeInPercentageForXmlSerialiser = value.Value;
                    this.ChangeInPercentageForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ChangeInPercentage")]
        public int ChangeInPercentageForXmlSerialiser {
            get {
                return this.changeInPercentageField;
            }
            set {
                this.changeInPercentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChangeInPercentageForXmlSerialiserSpecified {
            get {
                return this.changeInPercentageFieldSpecified;
            }
            set {
                this.changeInPercentageFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? ChangeInPercentageSecondVisit {
            get {
                if ((this.ChangeInPercentageSecondVisitForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ChangeInPercentageSecondVisitForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ChangeInPercentageSecondVisitForXmlSerialiserSpecified = false;
                }
                else {
                    this.ChangeInPercentageSecondVisitForXmlSerialiser = value.Value;
                    this.ChangeInPercentageSecondVisitForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ChangeInPercentageSecondVisit")]
        public int ChangeInPercentageSecondVisitForXmlSerialiser {
            get {
                return this.changeInPercentageSecondVisitField;
            }
            set {
                this.changeInPercentageSecondVisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChangeInPercentageSecondVisitForXmlSerialiserSpecified {
            get {
                return this.changeInPercentageSecondVisitFieldSpecified;
            }
            set {
                this.changeInPercentageSecondVisitFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OilPumpingRepayLoanControl {
        
        private decimal percentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OilPumpingSellOilControl {
        
        private bool isPercentageNotLitresField;
        
        private int amountField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsPercentageNotLitres {
            get {
                return this.isPercentageNotLitresField;
            }
            set {
                this.isPercentageNotLitresField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OilPumpingStrokeControl {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OilPumpingTaskControl {
        
        private int taskNoField;
        
        private decimal penaltyForRepeatField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TaskNo {
            get {
                return this.taskNoField;
            }
            set {
                this.taskNoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PenaltyForRepeat {
            get {
                return this.penaltyForRepeatField;
            }
            set {
                this.penaltyForRepeatField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OpenBand {
        
        private System.TimeSpan? fromField;
        
        private System.TimeSpan? toField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? From {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("From")]
        public string FromForXmlSerialiser {
            get {
                return this.fromField == null ? null : this.fromField.Value.ToString();
            }
            set {
                this.fromField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("To")]
        public string ToForXmlSerialiser {
            get {
                return this.toField == null ? null : this.toField.Value.ToString();
            }
            set {
                this.toField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class OpenBandRevisitControl {
        
        private int visitsAllowedInBandField;
        
        private bool countInvalidVisitsField;
        
        private OpenBand openBandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VisitsAllowedInBand {
            get {
                return this.visitsAllowedInBandField;
            }
            set {
                this.visitsAllowedInBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CountInvalidVisits {
            get {
                return this.countInvalidVisitsField;
            }
            set {
                this.countInvalidVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PendingPointsCollectionControl {
        
        private string nameField;
        
        private decimal pointsField;
        
        private decimal maxPendingPointsTeamField;
        
        private bool maxPendingPointsTeamFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? MaxPendingPointsTeam {
            get {
                if ((this.MaxPendingPointsTeamForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MaxPendingPointsTeamForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MaxPendingPointsTeamForXmlSerialiserSpecified = false;
                }
                else {
                    this.MaxPendingPointsTeamForXmlSerialiser = value.Value;
                    this.MaxPendingPointsTeamForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaxPendingPointsTeam")]
        public decimal MaxPendingPointsTeamForXmlSerialiser {
            get {
                return this.maxPendingPointsTeamField;
            }
            set {
                this.maxPendingPointsTeamField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxPendingPointsTeamForXmlSerialiserSpecified {
            get {
                return this.maxPendingPointsTeamFieldSpecified;
            }
            set {
                this.maxPendingPointsTeamFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PendingPointsDeliveryControl {
        
        private string[] collectionNameField;
        
        private bool requireExactCardsField;
        
        private int collectPointsSetNumberField;
        
        private bool collectPointsSetNumberFieldSpecified;
        
        private decimal pointsDeliveryLimitField;
        
        private bool pointsDeliveryLimitFieldSpecified;
        
        private int pointsSetNumberField;
        
        private string nothingPendingNoteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CollectionName")]
        public string[] CollectionName {
            get {
                return this.collectionNameField;
            }
            set {
                this.collectionNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RequireExactCards {
            get {
                return this.requireExactCardsField;
            }
            set {
                this.requireExactCardsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? CollectPointsSetNumber {
            get {
                if ((this.CollectPointsSetNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.CollectPointsSetNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.CollectPointsSetNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.CollectPointsSetNumberForXmlSerialiser = value.Value;
                    this.CollectPointsSetNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("CollectPointsSetNumber")]
        public int CollectPointsSetNumberForXmlSerialiser {
            get {
                return this.collectPointsSetNumberField;
            }
            set {
                this.collectPointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CollectPointsSetNumberForXmlSerialiserSpecified {
            get {
                return this.collectPointsSetNumberFieldSpecified;
            }
            set {
                this.collectPointsSetNumberFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PointsDeliveryLimit {
            get {
                if ((this.PointsDeliveryLimitForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.PointsDeliveryLimitForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.PointsDeliveryLimitForXmlSerialiserSpecified = false;
                }
                else {
                    this.PointsDeliveryLimitForXmlSerialiser = value.Value;
                    this.PointsDeliveryLimitForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PointsDeliveryLimit")]
        public decimal PointsDeliveryLimitForXmlSerialiser {
            get {
                return this.pointsDeliveryLimitField;
            }
            set {
                this.pointsDeliveryLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PointsDeliveryLimitForXmlSerialiserSpecified {
            get {
                return this.pointsDeliveryLimitFieldSpecified;
            }
            set {
                this.pointsDeliveryLimitFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NothingPendingNote {
            get {
                return this.nothingPendingNoteField;
            }
            set {
                this.nothingPendingNoteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PhaseControl {
        
        private SpellingCheckControl spellingCheckControlField;
        
        private int numberToPunchField;
        
        private bool numberToPunchFieldSpecified;
        
        private PrePointRequired[] prePointRequiredField;
        
        private PrePointProhibited[] prePointProhibitedField;
        
        private string noteOnPunchField;
        
        private CompulsoryControl compulsoryControlField;
        
        private BonusPenaltyTimeOrPoints[] bonusPenaltyTimeOrPointsField;
        
        private PrePointRegister[] prePointRegisterField;
        
        private PhaseControlTimeLimitFinish timeLimitFinishField;
        
        private SpellingLetterControl spellingLetterControlField;
        
        private PhaseControlPhaseChange phaseChangeField;
        
        private int phaseNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SpellingCheckControl")]
        public SpellingCheckControl SpellingCheckControl {
            get {
                return this.spellingCheckControlField;
            }
            set {
                this.spellingCheckControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? NumberToPunch {
            get {
                if ((this.NumberToPunchForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.NumberToPunchForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.NumberToPunchForXmlSerialiserSpecified = false;
                }
                else {
                    this.NumberToPunchForXmlSerialiser = value.Value;
                    this.NumberToPunchForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("NumberToPunch")]
        public int NumberToPunchForXmlSerialiser {
            get {
                return this.numberToPunchField;
            }
            set {
                this.numberToPunchField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberToPunchForXmlSerialiserSpecified {
            get {
                return this.numberToPunchFieldSpecified;
            }
            set {
                this.numberToPunchFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePointRequired")]
        public PrePointRequired[] PrePointRequired {
            get {
                return this.prePointRequiredField;
            }
            set {
                this.prePointRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePointProhibited")]
        public PrePointProhibited[] PrePointProhibited {
            get {
                return this.prePointProhibitedField;
            }
            set {
                this.prePointProhibitedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoteOnPunch {
            get {
                return this.noteOnPunchField;
            }
            set {
                this.noteOnPunchField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CompulsoryControl")]
        public CompulsoryControl CompulsoryControl {
            get {
                return this.compulsoryControlField;
            }
            set {
                this.compulsoryControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints[] BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePointRegister")]
        public PrePointRegister[] PrePointRegister {
            get {
                return this.prePointRegisterField;
            }
            set {
                this.prePointRegisterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitFinish")]
        public PhaseControlTimeLimitFinish TimeLimitFinish {
            get {
                return this.timeLimitFinishField;
            }
            set {
                this.timeLimitFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SpellingLetterControl")]
        public SpellingLetterControl SpellingLetterControl {
            get {
                return this.spellingLetterControlField;
            }
            set {
                this.spellingLetterControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PhaseChange")]
        public PhaseControlPhaseChange PhaseChange {
            get {
                return this.phaseChangeField;
            }
            set {
                this.phaseChangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PhaseNumber {
            get {
                return this.phaseNumberField;
            }
            set {
                this.phaseNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PhaseControlPhaseChangeSuccessTimeLimit {
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private System.TimeSpan timeLimitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitBonusOrPenalty")]
        public TimeLimitBonusOrPenalty[] TimeLimitBonusOrPenalty {
            get {
                return this.timeLimitBonusOrPenaltyField;
            }
            set {
                this.timeLimitBonusOrPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField.ToString();
            }
            set {
                this.timeLimitField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PhaseSettings {
        
        private int initialPhaseField;
        
        private PhaseSettingsPhase[] phaseField;
        
        private string noteForInvalidPhaseField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InitialPhase {
            get {
                return this.initialPhaseField;
            }
            set {
                this.initialPhaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Phase")]
        public PhaseSettingsPhase[] Phase {
            get {
                return this.phaseField;
            }
            set {
                this.phaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoteForInvalidPhase {
            get {
                return this.noteForInvalidPhaseField;
            }
            set {
                this.noteForInvalidPhaseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PhaseSettingsPhase {
        
        private int phaseNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PhaseNumber {
            get {
                return this.phaseNumberField;
            }
            set {
                this.phaseNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsBandControls {
        
        private PointsBandControl[] pointsBandControlField;
        
        private bool requireOffsetField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsBandControl")]
        public PointsBandControl[] PointsBandControl {
            get {
                return this.pointsBandControlField;
            }
            set {
                this.pointsBandControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RequireOffset {
            get {
                return this.requireOffsetField;
            }
            set {
                this.requireOffsetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsDrainControl {
        
        private bool isQuestionField;
        
        private int pointNoField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsQuestion {
            get {
                return this.isQuestionField;
            }
            set {
                this.isQuestionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointNo {
            get {
                return this.pointNoField;
            }
            set {
                this.pointNoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsLevelCheck {
        
        private int pointsSetNumberField;
        
        private decimal minPointsField;
        
        private bool punchInvalidField;
        
        private bool zeroPointsField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal MinPoints {
            get {
                return this.minPointsField;
            }
            set {
                this.minPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ZeroPoints {
            get {
                return this.zeroPointsField;
            }
            set {
                this.zeroPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsPercentage {
        
        private int pointsSetNumberField;
        
        private bool bonusOnlyField;
        
        private int percentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool BonusOnly {
            get {
                return this.bonusOnlyField;
            }
            set {
                this.bonusOnlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsTransferControl {
        
        private int pointsSetFromField;
        
        private PointsTransferControlRange[] rangeField;
        
        private decimal multiplierField;
        
        private bool multiplierFieldSpecified;
        
        private int pointsSetToField;
        
        private decimal capField;
        
        private bool capFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetFrom {
            get {
                return this.pointsSetFromField;
            }
            set {
                this.pointsSetFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Range")]
        public PointsTransferControlRange[] Range {
            get {
                return this.rangeField;
            }
            set {
                this.rangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Multiplier {
            get {
                if ((this.MultiplierForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MultiplierForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MultiplierForXmlSerialiserSpecified = false;
                }
                else {
                    this.MultiplierForXmlSerialiser = value.Value;
                    this.MultiplierForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Multiplier")]
        public decimal MultiplierForXmlSerialiser {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierForXmlSerialiserSpecified {
            get {
                return this.multiplierFieldSpecified;
            }
            set {
                this.multiplierFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetTo {
            get {
                return this.pointsSetToField;
            }
            set {
                this.pointsSetToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Cap {
            get {
                if ((this.CapForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.CapForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.CapForXmlSerialiserSpecified = false;
                }
                else {
                    this.CapForXmlSerialiser = value.Value;
                    this.CapForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Cap")]
        public decimal CapForXmlSerialiser {
            get {
                return this.capField;
            }
            set {
                this.capField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CapForXmlSerialiserSpecified {
            get {
                return this.capFieldSpecified;
            }
            set {
                this.capFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsTransferControlRange {
        
        private decimal pointsMinField;
        
        private bool pointsMinFieldSpecified;
        
        private decimal pointsMaxField;
        
        private bool pointsMaxFieldSpecified;
        
        private PointsTransferControlRangeCap capField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PointsMin {
            get {
                if ((this.PointsMinForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.PointsMinForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.PointsMinForXmlSerialiserSpecified = false;
                }
                else {
                    this.PointsMinForXmlSerialiser = value.Value;
                    this.PointsMinForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PointsMin")]
        public decimal PointsMinForXmlSerialiser {
            get {
                return this.pointsMinField;
            }
            set {
                this.pointsMinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PointsMinForXmlSerialiserSpecified {
            get {
                return this.pointsMinFieldSpecified;
            }
            set {
                this.pointsMinFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? PointsMax {
            get {
                if ((this.PointsMaxForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.PointsMaxForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.PointsMaxForXmlSerialiserSpecified = false;
                }
                else {
                    this.PointsMaxForXmlSerialiser = value.Value;
                    this.PointsMaxForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PointsMax")]
        public decimal PointsMaxForXmlSerialiser {
            get {
                return this.pointsMaxField;
            }
            set {
                this.pointsMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PointsMaxForXmlSerialiserSpecified {
            get {
                return this.pointsMaxFieldSpecified;
            }
            set {
                this.pointsMaxFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Cap")]
        public PointsTransferControlRangeCap Cap {
            get {
                return this.capField;
            }
            set {
                this.capField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerBetControl {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Hand", typeof(PokerBetControlHand))]
        [System.Xml.Serialization.XmlElementAttribute("Phase", typeof(PokerBetControlPhase))]
        [System.Xml.Serialization.XmlElementAttribute("Stake", typeof(PokerBetControlStake))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerBetControlHand {
        
        private PokerHandType valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PokerHandType Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerBetControlPhase {
        
        private int valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerBetControlStake {
        
        private int valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerDeckPointControl {
        
        private object[] itemsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Closed", typeof(PokerDeckPointControlClosed))]
        [System.Xml.Serialization.XmlElementAttribute("PlayingCard", typeof(PlayingCard))]
        [System.Xml.Serialization.XmlElementAttribute("AlterCard", typeof(PokerDeckPointControlAlterCard))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerDeckPointControlAlterCard {
        
        private int suitIncreaseField;
        
        private bool suitIncreaseFieldSpecified;
        
        private int rankIncreaseField;
        
        private bool rankIncreaseFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? SuitIncrease {
            get {
                if ((this.SuitIncreaseForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.SuitIncreaseForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.SuitIncreaseForXmlSerialiserSpecified = false;
                }
                else {
                    this.SuitIncreaseForXmlSerialiser = value.Value;
                    this.SuitIncreaseForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("SuitIncrease")]
        public int SuitIncreaseForXmlSerialiser {
            get {
                return this.suitIncreaseField;
            }
            set {
                this.suitIncreaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SuitIncreaseForXmlSerialiserSpecified {
            get {
                return this.suitIncreaseFieldSpecified;
            }
            set {
                this.suitIncreaseFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? RankIncrease {
            get {
                if ((this.RankIncreaseForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.RankIncreaseForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.RankIncreaseForXmlSerialiserSpecified = false;
                }
                else {
                    this.RankIncreaseForXmlSerialiser = value.Value;
                    this.RankIncreaseForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("RankIncrease")]
        public int RankIncreaseForXmlSerialiser {
            get {
                return this.rankIncreaseField;
            }
            set {
                this.rankIncreaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RankIncreaseForXmlSerialiserSpecified {
            get {
                return this.rankIncreaseFieldSpecified;
            }
            set {
                this.rankIncreaseFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerDeckPointControlClosed {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerInitialCardControl {
        
        private PlayingCard playingCardField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PlayingCard")]
        public PlayingCard PlayingCard {
            get {
                return this.playingCardField;
            }
            set {
                this.playingCardField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerWildcardControl {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Rank", typeof(PokerWildcardControlRank))]
        [System.Xml.Serialization.XmlElementAttribute("Suit", typeof(PokerWildcardControlSuit))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerWildcardControlRank {
        
        private PlayingCardRank valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PlayingCardRank Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PokerWildcardControlSuit {
        
        private PlayingCardSuit valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PlayingCardSuit Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioControl {
        
        private string companyNameField;
        
        private decimal buyPercentageField;
        
        private PortfolioControlSpecialistPurchase specialistPurchaseField;
        
        private bool sellField;
        
        private PortfolioRoleMultiplier[] portfolioRoleMultiplierField;
        
        private PortfolioControlPortfolioRolePurchase portfolioRolePurchaseField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal BuyPercentage {
            get {
                return this.buyPercentageField;
            }
            set {
                this.buyPercentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SpecialistPurchase")]
        public PortfolioControlSpecialistPurchase SpecialistPurchase {
            get {
                return this.specialistPurchaseField;
            }
            set {
                this.specialistPurchaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Sell {
            get {
                return this.sellField;
            }
            set {
                this.sellField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PortfolioRoleMultiplier")]
        public PortfolioRoleMultiplier[] PortfolioRoleMultiplier {
            get {
                return this.portfolioRoleMultiplierField;
            }
            set {
                this.portfolioRoleMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PortfolioRolePurchase")]
        public PortfolioControlPortfolioRolePurchase PortfolioRolePurchase {
            get {
                return this.portfolioRolePurchaseField;
            }
            set {
                this.portfolioRolePurchaseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioControlPortfolioRolePurchasePortfolioRoleToBuyPercentage {
        
        private string portfolioRoleField;
        
        private decimal buyPercentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal BuyPercentage {
            get {
                return this.buyPercentageField;
            }
            set {
                this.buyPercentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PortfolioRole {
            get {
                return this.portfolioRoleField;
            }
            set {
                this.portfolioRoleField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioImprovementControl {
        
        private string typeField;
        
        private bool needPurchaseApplicableCompanyFirstField;
        
        private PortfolioImprovementControlCompany[] companyField;
        
        private int slotField;
        
        private bool slotFieldSpecified;
        
        private decimal valueField;
        
        private bool valueFieldSpecified;
        
        private bool applyValueDirectlySalePriceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NeedPurchaseApplicableCompanyFirst {
            get {
                return this.needPurchaseApplicableCompanyFirstField;
            }
            set {
                this.needPurchaseApplicableCompanyFirstField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Company")]
        public PortfolioImprovementControlCompany[] Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Slot {
            get {
                if ((this.SlotForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.SlotForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.SlotForXmlSerialiserSpecified = false;
                }
                else {
                    this.SlotForXmlSerialiser = value.Value;
                    this.SlotForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Slot")]
        public int SlotForXmlSerialiser {
            get {
                return this.slotField;
            }
            set {
                this.slotField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SlotForXmlSerialiserSpecified {
            get {
                return this.slotFieldSpecified;
            }
            set {
                this.slotFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Value {
            get {
                if ((this.ValueForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ValueForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ValueForXmlSerialiserSpecified = false;
                }
                else {
                    this.ValueForXmlSerialiser = value.Value;
                    this.ValueForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public decimal ValueForXmlSerialiser {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueForXmlSerialiserSpecified {
            get {
                return this.valueFieldSpecified;
            }
            set {
                this.valueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ApplyValueDirectlySalePrice {
            get {
                return this.applyValueDirectlySalePriceField;
            }
            set {
                this.applyValueDirectlySalePriceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioImprovementControlCompany {
        
        private string nameField;
        
        private decimal percentageField;
        
        private bool percentageFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Percentage {
            get {
                if ((this.PercentageForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.PercentageForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.PercentageForXmlSerialiserSpecified = false;
                }
                else {
                    this.PercentageForXmlSerialiser = value.Value;
                    this.PercentageForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Percentage")]
        public decimal PercentageForXmlSerialiser {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PercentageForXmlSerialiserSpecified {
            get {
                return this.percentageFieldSpecified;
            }
            set {
                this.percentageFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioRoleMultiplier {
        
        /// <remarks/>
        public PortfolioRoleMultiplier() {
            this.onlyOwnerRolesField = false;
        }
        
        private Role[] roleField;
        
        private decimal multiplierField;
        
        private bool onlyOwnerRolesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Role")]
        public Role[] Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OnlyOwnerRoles {
            get {
                return this.onlyOwnerRolesField;
            }
            set {
                this.onlyOwnerRolesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioRoleSelectionControl {
        
        private string nameField;
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSellAllControl {
        
        private PortfolioSellAllControlGroup[] groupField;
        
        private PortfolioRoleMultiplier[] portfolioRoleMultiplierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Group")]
        public PortfolioSellAllControlGroup[] Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PortfolioRoleMultiplier")]
        public PortfolioRoleMultiplier[] PortfolioRoleMultiplier {
            get {
                return this.portfolioRoleMultiplierField;
            }
            set {
                this.portfolioRoleMultiplierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSellAllControlGroup {
        
        private int numberField;
        
        private PortfolioSellAllControlGroupMultiplier[] multiplierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Multiplier")]
        public PortfolioSellAllControlGroupMultiplier[] Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioSellAllControlGroupMultiplier {
        
        private int countSuccessfulSaleField;
        
        private decimal multiplierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CountSuccessfulSale {
            get {
                return this.countSuccessfulSaleField;
            }
            set {
                this.countSuccessfulSaleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrePointClear {
        
        private bool stillClearIfInvalidField;
        
        private PrePointControl[] prePointControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StillClearIfInvalid {
            get {
                return this.stillClearIfInvalidField;
            }
            set {
                this.stillClearIfInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePointControl")]
        public PrePointControl[] PrePointControl {
            get {
                return this.prePointControlField;
            }
            set {
                this.prePointControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrePointClearAll {
        
        private bool stillClearIfInvalidField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StillClearIfInvalid {
            get {
                return this.stillClearIfInvalidField;
            }
            set {
                this.stillClearIfInvalidField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrePointControl {
        
        private bool perCardField;
        
        private string prePointNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PrePointName {
            get {
                return this.prePointNameField;
            }
            set {
                this.prePointNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrePointRequired {
        
        private PrePointSet[] prePointSetField;
        
        private string labelForNoPrePointVisitField;
        
        private PrePointRequiredPenalty penaltyField;
        
        private bool punchInvalidField;
        
        private TimeBandControl[] timeBandControlField;
        
        private PrePointRequiredClearType clearPrePointVisitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePointSet")]
        public PrePointSet[] PrePointSet {
            get {
                return this.prePointSetField;
            }
            set {
                this.prePointSetField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LabelForNoPrePointVisit {
            get {
                return this.labelForNoPrePointVisitField;
            }
            set {
                this.labelForNoPrePointVisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Penalty")]
        public PrePointRequiredPenalty Penalty {
            get {
                return this.penaltyField;
            }
            set {
                this.penaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl {
            get {
                return this.timeBandControlField;
            }
            set {
                this.timeBandControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PrePointRequiredClearType ClearPrePointVisit {
            get {
                return this.clearPrePointVisitField;
            }
            set {
                this.clearPrePointVisitField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrePointSet {
        
        private PrePointControl[] prePointControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrePointControl")]
        public PrePointControl[] PrePointControl {
            get {
                return this.prePointControlField;
            }
            set {
                this.prePointControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrintManualValue {
        
        private string manualValueFieldNameField;
        
        private string valueMissingNoteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldName {
            get {
                return this.manualValueFieldNameField;
            }
            set {
                this.manualValueFieldNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ValueMissingNote {
            get {
                return this.valueMissingNoteField;
            }
            set {
                this.valueMissingNoteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrisonerEscortCheckpoint {
        
        private int numberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrisonerEscortDestination {
        
        private int numberField;
        
        private OpenBand openBandField;
        
        private PointsControl pointsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrisonerEscortOfficer {
        
        private PointsControl pointsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrisonerEscortRoute {
        
        private int destinationField;
        
        private PrisonerEscortCheckpoint[] prisonerEscortCheckpointField;
        
        private int numberField;
        
        private int deniedQuotaField;
        
        private int escortQuotaField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Destination {
            get {
                return this.destinationField;
            }
            set {
                this.destinationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrisonerEscortCheckpoint")]
        public PrisonerEscortCheckpoint[] PrisonerEscortCheckpoint {
            get {
                return this.prisonerEscortCheckpointField;
            }
            set {
                this.prisonerEscortCheckpointField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DeniedQuota {
            get {
                return this.deniedQuotaField;
            }
            set {
                this.deniedQuotaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EscortQuota {
            get {
                return this.escortQuotaField;
            }
            set {
                this.escortQuotaField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrisonerEscortSettings {
        
        private int prisonerTotalField;
        
        private PrisonerEscortRoute[] prisonerEscortRouteField;
        
        private int pointsSetNumberField;
        
        private int suspicionBelowEstimateField;
        
        private int suspicionAboveEstimateField;
        
        private int suspicionRemainingPrisonersField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PrisonerTotal {
            get {
                return this.prisonerTotalField;
            }
            set {
                this.prisonerTotalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrisonerEscortRoute")]
        public PrisonerEscortRoute[] PrisonerEscortRoute {
            get {
                return this.prisonerEscortRouteField;
            }
            set {
                this.prisonerEscortRouteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SuspicionBelowEstimate {
            get {
                return this.suspicionBelowEstimateField;
            }
            set {
                this.suspicionBelowEstimateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SuspicionAboveEstimate {
            get {
                return this.suspicionAboveEstimateField;
            }
            set {
                this.suspicionAboveEstimateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SuspicionRemainingPrisoners {
            get {
                return this.suspicionRemainingPrisonersField;
            }
            set {
                this.suspicionRemainingPrisonersField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ProRataPointsToPoints {
        
        private int proRataNoField;
        
        private bool highestPointsFirstField;
        
        private decimal maxPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ProRataNo {
            get {
                return this.proRataNoField;
            }
            set {
                this.proRataNoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HighestPointsFirst {
            get {
                return this.highestPointsFirstField;
            }
            set {
                this.highestPointsFirstField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal MaxPoints {
            get {
                return this.maxPointsField;
            }
            set {
                this.maxPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ProjectDevelopmentCompulsoryControl {
        
        private string projectNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProjectName {
            get {
                return this.projectNameField;
            }
            set {
                this.projectNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ProjectDevelopmentValueControl {
        
        private int valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class RalriTroControl {
        
        private bool shutAtCloseField;
        
        private bool shutAtCloseFieldSpecified;
        
        private bool openAtStartField;
        
        private bool openAtStartFieldSpecified;
        
        private RalriTroControlsShut shutField;
        
        private bool shutFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool? ShutAtClose {
            get {
                if ((this.ShutAtCloseForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ShutAtCloseForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ShutAtCloseForXmlSerialiserSpecified = false;
                }
                else {
                    this.ShutAtCloseForXmlSerialiser = value.Value;
                    this.ShutAtCloseForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ShutAtClose")]
        public bool ShutAtCloseForXmlSerialiser {
            get {
                return this.shutAtCloseField;
            }
            set {
                this.shutAtCloseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShutAtCloseForXmlSerialiserSpecified {
            get {
                return this.shutAtCloseFieldSpecified;
            }
            set {
                this.shutAtCloseFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool? OpenAtStart {
            get {
                if ((this.OpenAtStartForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.OpenAtStartForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.OpenAtStartForXmlSerialiserSpecified = false;
                }
                else {
                    this.OpenAtStartForXmlSerialiser = value.Value;
                    this.OpenAtStartForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("OpenAtStart")]
        public bool OpenAtStartForXmlSerialiser {
            get {
                return this.openAtStartField;
            }
            set {
                this.openAtStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OpenAtStartForXmlSerialiserSpecified {
            get {
                return this.openAtStartFieldSpecified;
            }
            set {
                this.openAtStartFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RalriTroControlsShut? Shut {
            get {
                if ((this.ShutForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ShutForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ShutForXmlSerialiserSpecified = false;
                }
                else {
                    this.ShutForXmlSerialiser = value.Value;
                    this.ShutForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Shut")]
        public RalriTroControlsShut ShutForXmlSerialiser {
            get {
                return this.shutField;
            }
            set {
                this.shutField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShutForXmlSerialiserSpecified {
            get {
                return this.shutFieldSpecified;
            }
            set {
                this.shutFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class RankingBonus {
        
        private int positionFromField;
        
        private int positionToField;
        
        private TimeControl timeControlField;
        
        private PointsControl pointsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PositionFrom {
            get {
                return this.positionFromField;
            }
            set {
                this.positionFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PositionTo {
            get {
                return this.positionToField;
            }
            set {
                this.positionToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class RankingPoints {
        
        private int rankingNoField;
        
        private RankingBonus[] rankingBonusField;
        
        private bool highestFirstField;
        
        private int pointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RankingNo {
            get {
                return this.rankingNoField;
            }
            set {
                this.rankingNoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingBonus")]
        public RankingBonus[] RankingBonus {
            get {
                return this.rankingBonusField;
            }
            set {
                this.rankingBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HighestFirst {
            get {
                return this.highestFirstField;
            }
            set {
                this.highestFirstField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class RevisitControl {
        
        private RevisitControlBand[] revisitControlBandField;
        
        private bool countInvalidVisitsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RevisitControlBand")]
        public RevisitControlBand[] RevisitControlBand {
            get {
                return this.revisitControlBandField;
            }
            set {
                this.revisitControlBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CountInvalidVisits {
            get {
                return this.countInvalidVisitsField;
            }
            set {
                this.countInvalidVisitsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class RevisitControlBand {
        
        private int visitNumberFromField;
        
        private int visitNumberToField;
        
        private bool visitNumberToFieldSpecified;
        
        private bool punchInvalidField;
        
        private string noteField;
        
        private TimeControl timeControlField;
        
        private PointsControl pointsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VisitNumberFrom {
            get {
                return this.visitNumberFromField;
            }
            set {
                this.visitNumberFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? VisitNumberTo {
            get {
                if ((this.VisitNumberToForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.VisitNumberToForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.VisitNumberToForXmlSerialiserSpecified = false;
                }
                else {
                    this.VisitNumberToForXmlSerialiser = value.Value;
                    this.VisitNumberToForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("VisitNumberTo")]
        public int VisitNumberToForXmlSerialiser {
            get {
                return this.visitNumberToField;
            }
            set {
                this.visitNumberToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VisitNumberToForXmlSerialiserSpecified {
            get {
                return this.visitNumberToFieldSpecified;
            }
            set {
                this.visitNumberToFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class Role {
        
        private string nameField;
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class RunningOutOfTimeControl {
        
        private System.TimeSpan? timeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField == null ? null : this.timeField.Value.ToString();
            }
            set {
                this.timeField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichFillingSupplierControl {
        
        private string fillingNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FillingName {
            get {
                return this.fillingNameField;
            }
            set {
                this.fillingNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichProductionControl {
        
        private bool isProteinField;
        
        private string proteinOrFillingNameField;
        
        private decimal costField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsProtein {
            get {
                return this.isProteinField;
            }
            set {
                this.isProteinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProteinOrFillingName {
            get {
                return this.proteinOrFillingNameField;
            }
            set {
                this.proteinOrFillingNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Cost {
            get {
                return this.costField;
            }
            set {
                this.costField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichProteinSupplierControl {
        
        private string supplierLetterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SupplierLetter {
            get {
                return this.supplierLetterField;
            }
            set {
                this.supplierLetterField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichRetailControl {
        
        private int numberSetsField;
        
        private int discountPercentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberSets {
            get {
                return this.numberSetsField;
            }
            set {
                this.numberSetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DiscountPercentage {
            get {
                return this.discountPercentageField;
            }
            set {
                this.discountPercentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichSettings {
        
        private SandwichSettingsProteinSupply[] proteinSupplyField;
        
        private SandwichSettingsSandwichType[] sandwichTypeField;
        
        private decimal unlistedSandwichMarkupMultiplierField;
        
        private int pointSetNumberCashPointField;
        
        private SandwichSettingsNumberSandwichTypes[] numberSandwichTypesField;
        
        private int profitResultingDecimalPlacesField;
        
        private int pointSetNumberProfitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ProteinSupply")]
        public SandwichSettingsProteinSupply[] ProteinSupply {
            get {
                return this.proteinSupplyField;
            }
            set {
                this.proteinSupplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SandwichType")]
        public SandwichSettingsSandwichType[] SandwichType {
            get {
                return this.sandwichTypeField;
            }
            set {
                this.sandwichTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal UnlistedSandwichMarkupMultiplier {
            get {
                return this.unlistedSandwichMarkupMultiplierField;
            }
            set {
                this.unlistedSandwichMarkupMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointSetNumberCashPoint {
            get {
                return this.pointSetNumberCashPointField;
            }
            set {
                this.pointSetNumberCashPointField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberSandwichTypes")]
        public SandwichSettingsNumberSandwichTypes[] NumberSandwichTypes {
            get {
                return this.numberSandwichTypesField;
            }
            set {
                this.numberSandwichTypesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ProfitResultingDecimalPlaces {
            get {
                return this.profitResultingDecimalPlacesField;
            }
            set {
                this.profitResultingDecimalPlacesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointSetNumberProfit {
            get {
                return this.pointSetNumberProfitField;
            }
            set {
                this.pointSetNumberProfitField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichSettingsNumberSandwichTypes {
        
        private int numberSandwichTypesField;
        
        private decimal profitLossPercentageField;
        
        private SandwichSettingsNumberSandwichTypesSandwichSetsUnsold sandwichSetsUnsoldField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberSandwichTypes {
            get {
                return this.numberSandwichTypesField;
            }
            set {
                this.numberSandwichTypesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ProfitLossPercentage {
            get {
                return this.profitLossPercentageField;
            }
            set {
                this.profitLossPercentageField = value;
            }
        }
        
        /// <remarks/>
        public SandwichSettingsNumberSandwichTypesSandwichSetsUnsold SandwichSetsUnsold {
            get {
                return this.sandwichSetsUnsoldField;
            }
            set {
                this.sandwichSetsUnsoldField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichSettingsNumberSandwichTypesSandwichSetsUnsold {
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichSettingsProteinSupply {
        
        private string lettersField;
        
        private string proteinNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Letters {
            get {
                return this.lettersField;
            }
            set {
                this.lettersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProteinName {
            get {
                return this.proteinNameField;
            }
            set {
                this.proteinNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SandwichSettingsSandwichType {
        
        private decimal markupField;
        
        private string proteinNameField;
        
        private string fillingNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Markup {
            get {
                return this.markupField;
            }
            set {
                this.markupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProteinName {
            get {
                return this.proteinNameField;
            }
            set {
                this.proteinNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FillingName {
            get {
                return this.fillingNameField;
            }
            set {
                this.fillingNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SectionChange {
        
        private string section1Field;
        
        private string section2Field;
        
        private bool allowBackToSection1Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Section1 {
            get {
                return this.section1Field;
            }
            set {
                this.section1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Section2 {
            get {
                return this.section2Field;
            }
            set {
                this.section2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowBackToSection1 {
            get {
                return this.allowBackToSection1Field;
            }
            set {
                this.allowBackToSection1Field = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SectionControl {
        
        private string sectionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Section {
            get {
                return this.sectionField;
            }
            set {
                this.sectionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SectionSettings {
        
        private string startSectionField;
        
        private bool autoChangeSectionField;
        
        private bool eachSectionOnlyOnceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StartSection {
            get {
                return this.startSectionField;
            }
            set {
                this.startSectionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AutoChangeSection {
            get {
                return this.autoChangeSectionField;
            }
            set {
                this.autoChangeSectionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EachSectionOnlyOnce {
            get {
                return this.eachSectionOnlyOnceField;
            }
            set {
                this.eachSectionOnlyOnceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequenceBands {
        
        private SequenceBandTimeType bandTimeTypeField;
        
        private TimeBandControl[] timeBandControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SequenceBandTimeType BandTimeType {
            get {
                return this.bandTimeTypeField;
            }
            set {
                this.bandTimeTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl {
            get {
                return this.timeBandControlField;
            }
            set {
                this.timeBandControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequenceBonusLevelControl {
        
        private SkillsControl skillsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsControl")]
        public SkillsControl SkillsControl {
            get {
                return this.skillsControlField;
            }
            set {
                this.skillsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequenceBonusWithMultipliedPoints {
        
        private int minNumberSequencesField;
        
        private BonusPenaltyTimeOrPoints[] bonusPenaltyTimeOrPointsField;
        
        private SequenceBonusWithMultipliedPointsMultipliedPoints multipliedPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinNumberSequences {
            get {
                return this.minNumberSequencesField;
            }
            set {
                this.minNumberSequencesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints[] BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MultipliedPoints")]
        public SequenceBonusWithMultipliedPointsMultipliedPoints MultipliedPoints {
            get {
                return this.multipliedPointsField;
            }
            set {
                this.multipliedPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequenceCompleteRequiredControl {
        
        private int sequenceSetNumberField;
        
        private string sequenceNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SequenceSetNumber {
            get {
                return this.sequenceSetNumberField;
            }
            set {
                this.sequenceSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SequenceName {
            get {
                return this.sequenceNameField;
            }
            set {
                this.sequenceNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequenceControl {
        
        private int sequenceSetNumberField;
        
        private bool resetBeforeField;
        
        private string nameInSequencesField;
        
        private bool alwaysLastInSequenceField;
        
        private bool resetAfterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SequenceSetNumber {
            get {
                return this.sequenceSetNumberField;
            }
            set {
                this.sequenceSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ResetBefore {
            get {
                return this.resetBeforeField;
            }
            set {
                this.resetBeforeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NameInSequences {
            get {
                return this.nameInSequencesField;
            }
            set {
                this.nameInSequencesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AlwaysLastInSequence {
            get {
                return this.alwaysLastInSequenceField;
            }
            set {
                this.alwaysLastInSequenceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ResetAfter {
            get {
                return this.resetAfterField;
            }
            set {
                this.resetAfterField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequenceOrder {
        
        private bool freeOrderField;
        
        private string nameInSequencesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FreeOrder {
            get {
                return this.freeOrderField;
            }
            set {
                this.freeOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NameInSequences {
            get {
                return this.nameInSequencesField;
            }
            set {
                this.nameInSequencesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequencesStartControl {
        
        private int sequenceSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SequenceSetNumber {
            get {
                return this.sequenceSetNumberField;
            }
            set {
                this.sequenceSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsCheck {
        
        private SkillsLevelRequired[] skillsLevelRequiredField;
        
        private bool mustBeGreaterThanField;
        
        private SkillsCheckFail failField;
        
        private SkillsCheckSuccess successField;
        
        private bool resetAfterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsLevelRequired")]
        public SkillsLevelRequired[] SkillsLevelRequired {
            get {
                return this.skillsLevelRequiredField;
            }
            set {
                this.skillsLevelRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MustBeGreaterThan {
            get {
                return this.mustBeGreaterThanField;
            }
            set {
                this.mustBeGreaterThanField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Fail")]
        public SkillsCheckFail Fail {
            get {
                return this.failField;
            }
            set {
                this.failField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Success")]
        public SkillsCheckSuccess Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ResetAfter {
            get {
                return this.resetAfterField;
            }
            set {
                this.resetAfterField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsCheckResult {
        
        private string noteField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsCheckResultTotalSkillLevel {
        
        private int totalSkillsFromField;
        
        private int totalSkillsToField;
        
        private SkillsCheckResult skillsCheckResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TotalSkillsFrom {
            get {
                return this.totalSkillsFromField;
            }
            set {
                this.totalSkillsFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TotalSkillsTo {
            get {
                return this.totalSkillsToField;
            }
            set {
                this.totalSkillsToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsCheckResult")]
        public SkillsCheckResult SkillsCheckResult {
            get {
                return this.skillsCheckResultField;
            }
            set {
                this.skillsCheckResultField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsControl {
        
        private bool allowRevisitField;
        
        private SkillsLevelValue[] skillsLevelValueField;
        
        private bool replacePreviousSkillLevelField;
        
        private SkillsLevelOutput[] skillsLevelOutputField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowRevisit {
            get {
                return this.allowRevisitField;
            }
            set {
                this.allowRevisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsLevelValue")]
        public SkillsLevelValue[] SkillsLevelValue {
            get {
                return this.skillsLevelValueField;
            }
            set {
                this.skillsLevelValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ReplacePreviousSkillLevel {
            get {
                return this.replacePreviousSkillLevelField;
            }
            set {
                this.replacePreviousSkillLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsLevelOutput")]
        public SkillsLevelOutput[] SkillsLevelOutput {
            get {
                return this.skillsLevelOutputField;
            }
            set {
                this.skillsLevelOutputField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsLevelConsumptionReset {
        
        private string typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsLevelOutput {
        
        private bool overallTotalField;
        
        private string preLabelField;
        
        private bool useTypeAsPreLabelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OverallTotal {
            get {
                return this.overallTotalField;
            }
            set {
                this.overallTotalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PreLabel {
            get {
                return this.preLabelField;
            }
            set {
                this.preLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseTypeAsPreLabel {
            get {
                return this.useTypeAsPreLabelField;
            }
            set {
                this.useTypeAsPreLabelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsLevelRequired {
        
        private SkillsLevelValue skillsLevelValueField;
        
        private SkillsLevelRequiredSkillsConsume skillsConsumeField;
        
        private int useMultiplierNumberField;
        
        private bool useMultiplierNumberFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsLevelValue")]
        public SkillsLevelValue SkillsLevelValue {
            get {
                return this.skillsLevelValueField;
            }
            set {
                this.skillsLevelValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsConsume")]
        public SkillsLevelRequiredSkillsConsume SkillsConsume {
            get {
                return this.skillsConsumeField;
            }
            set {
                this.skillsConsumeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? UseMultiplierNumber {
            get {
                if ((this.UseMultiplierNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.UseMultiplierNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.UseMultiplierNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.UseMultiplierNumberForXmlSerialiser = value.Value;
                    this.UseMultiplierNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("UseMultiplierNumber")]
        public int UseMultiplierNumberForXmlSerialiser {
            get {
                return this.useMultiplierNumberField;
            }
            set {
                this.useMultiplierNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseMultiplierNumberForXmlSerialiserSpecified {
            get {
                return this.useMultiplierNumberFieldSpecified;
            }
            set {
                this.useMultiplierNumberFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsLevelValue {
        
        private string typeField;
        
        private int valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnakesAndLaddersSettings {
        
        private SnakesAndLaddersSquare[] snakesAndLaddersSquareField;
        
        private bool needLandExactFinishField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private string ladderNoteField;
        
        private string snakeNoteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SnakesAndLaddersSquare")]
        public SnakesAndLaddersSquare[] SnakesAndLaddersSquare {
            get {
                return this.snakesAndLaddersSquareField;
            }
            set {
                this.snakesAndLaddersSquareField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NeedLandExactFinish {
            get {
                return this.needLandExactFinishField;
            }
            set {
                this.needLandExactFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LadderNote {
            get {
                return this.ladderNoteField;
            }
            set {
                this.ladderNoteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SnakeNote {
            get {
                return this.snakeNoteField;
            }
            set {
                this.snakeNoteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnakesAndLaddersSquare {
        
        private int squareField;
        
        private string noteField;
        
        private bool missATurnField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private int goForwardBackField;
        
        private bool goForwardBackFieldSpecified;
        
        private int snakeLadderToSquareField;
        
        private bool snakeLadderToSquareFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Square {
            get {
                return this.squareField;
            }
            set {
                this.squareField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MissATurn {
            get {
                return this.missATurnField;
            }
            set {
                this.missATurnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? GoForwardBack {
            get {
                if ((this.GoForwardBackForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.GoForwardBackForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.GoForwardBackForXmlSerialiserSpecified = false;
                }
                else {
                    this.GoForwardBackForXmlSerialiser = value.Value;
                    this.GoForwardBackForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("GoForwardBack")]
        public int GoForwardBackForXmlSerialiser {
            get {
                return this.goForwardBackField;
            }
            set {
                this.goForwardBackField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GoForwardBackForXmlSerialiserSpecified {
            get {
                return this.goForwardBackFieldSpecified;
            }
            set {
                this.goForwardBackFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? SnakeLadderToSquare {
            get {
                if ((this.SnakeLadderToSquareForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.SnakeLadderToSquareForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.SnakeLadderToSquareForXmlSerialiserSpecified = false;
                }
                else {
                    this.SnakeLadderToSquareForXmlSerialiser = value.Value;
                    this.SnakeLadderToSquareForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("SnakeLadderToSquare")]
        public int SnakeLadderToSquareForXmlSerialiser {
            get {
                return this.snakeLadderToSquareField;
            }
            set {
                this.snakeLadderToSquareField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SnakeLadderToSquareForXmlSerialiserSpecified {
            get {
                return this.snakeLadderToSquareFieldSpecified;
            }
            set {
                this.snakeLadderToSquareFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnakesAndLaddersVisitedSquareBonusControl {
        
        private bool mustBeOnSquareField;
        
        private int squareField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MustBeOnSquare {
            get {
                return this.mustBeOnSquareField;
            }
            set {
                this.mustBeOnSquareField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Square {
            get {
                return this.squareField;
            }
            set {
                this.squareField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapControl {
        
        private OpenBand[] openBandField;
        
        private bool prependRoundNumberToGroupNameField;
        
        private bool punchInvalidIfTooLateField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand[] OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PrependRoundNumberToGroupName {
            get {
                return this.prependRoundNumberToGroupNameField;
            }
            set {
                this.prependRoundNumberToGroupNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PunchInvalidIfTooLate {
            get {
                return this.punchInvalidIfTooLateField;
            }
            set {
                this.punchInvalidIfTooLateField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapGroup {
        
        private int numberWithinGroupField;
        
        private SnapGroupBand[] snapGroupBandField;
        
        private int multiplierNumberField;
        
        private bool multiplierNumberFieldSpecified;
        
        private SnapGroupManualValuePointsBonus manualValuePointsBonusField;
        
        private SnapGroupNotSnap notSnapField;
        
        private string groupNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberWithinGroup {
            get {
                return this.numberWithinGroupField;
            }
            set {
                this.numberWithinGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SnapGroupBand")]
        public SnapGroupBand[] SnapGroupBand {
            get {
                return this.snapGroupBandField;
            }
            set {
                this.snapGroupBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MultiplierNumber {
            get {
                if ((this.MultiplierNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MultiplierNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MultiplierNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.MultiplierNumberForXmlSerialiser = value.Value;
                    this.MultiplierNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MultiplierNumber")]
        public int MultiplierNumberForXmlSerialiser {
            get {
                return this.multiplierNumberField;
            }
            set {
                this.multiplierNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierNumberForXmlSerialiserSpecified {
            get {
                return this.multiplierNumberFieldSpecified;
            }
            set {
                this.multiplierNumberFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ManualValuePointsBonus")]
        public SnapGroupManualValuePointsBonus ManualValuePointsBonus {
            get {
                return this.manualValuePointsBonusField;
            }
            set {
                this.manualValuePointsBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NotSnap")]
        public SnapGroupNotSnap NotSnap {
            get {
                return this.notSnapField;
            }
            set {
                this.notSnapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapGroupBand {
        
        private System.TimeSpan snapFromField;
        
        private System.TimeSpan snapToField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan SnapFrom {
            get {
                return this.snapFromField;
            }
            set {
                this.snapFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("SnapFrom")]
        public string SnapFromForXmlSerialiser {
            get {
                return this.snapFromField.ToString();
            }
            set {
                this.snapFromField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan SnapTo {
            get {
                return this.snapToField;
            }
            set {
                this.snapToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("SnapTo")]
        public string SnapToForXmlSerialiser {
            get {
                return this.snapToField.ToString();
            }
            set {
                this.snapToField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapRoundStartControl {
        
        private string roundNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RoundName {
            get {
                return this.roundNameField;
            }
            set {
                this.roundNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapSectorControl {
        
        private string sectorField;
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sector {
            get {
                return this.sectorField;
            }
            set {
                this.sectorField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapSectorSettings {
        
        private SnapGroupBand[] snapGroupBandField;
        
        private string snapWordField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SnapGroupBand")]
        public SnapGroupBand[] SnapGroupBand {
            get {
                return this.snapGroupBandField;
            }
            set {
                this.snapGroupBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SnapWord {
            get {
                return this.snapWordField;
            }
            set {
                this.snapWordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapSettings {
        
        private string snapWordField;
        
        private SnapGroup[] snapGroupField;
        
        private bool timeIsSinceLastSnapField;
        
        private bool samePairSnapField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SnapWord {
            get {
                return this.snapWordField;
            }
            set {
                this.snapWordField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SnapGroup")]
        public SnapGroup[] SnapGroup {
            get {
                return this.snapGroupField;
            }
            set {
                this.snapGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TimeIsSinceLastSnap {
            get {
                return this.timeIsSinceLastSnapField;
            }
            set {
                this.timeIsSinceLastSnapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SamePairSnap {
            get {
                return this.samePairSnapField;
            }
            set {
                this.samePairSnapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnookerSettings {
        
        private bool requireColourAfterRedField;
        
        private bool foulShotInvalidField;
        
        private decimal foulShotMinimumField;
        
        private bool foulShotMinimumFieldSpecified;
        
        private SnookerSettingsHighestBreakRanking highestBreakRankingField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RequireColourAfterRed {
            get {
                return this.requireColourAfterRedField;
            }
            set {
                this.requireColourAfterRedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FoulShotInvalid {
            get {
                return this.foulShotInvalidField;
            }
            set {
                this.foulShotInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? FoulShotMinimum {
            get {
                if ((this.FoulShotMinimumForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.FoulShotMinimumForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.FoulShotMinimumForXmlSerialiserSpecified = false;
                }
                else {
                    this.FoulShotMinimumForXmlSerialiser = value.Value;
                    this.FoulShotMinimumForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FoulShotMinimum")]
        public decimal FoulShotMinimumForXmlSerialiser {
            get {
                return this.foulShotMinimumField;
            }
            set {
                this.foulShotMinimumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FoulShotMinimumForXmlSerialiserSpecified {
            get {
                return this.foulShotMinimumFieldSpecified;
            }
            set {
                this.foulShotMinimumFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HighestBreakRanking")]
        public SnookerSettingsHighestBreakRanking HighestBreakRanking {
            get {
                return this.highestBreakRankingField;
            }
            set {
                this.highestBreakRankingField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnookerSettingsHighestBreakRanking {
        
        private bool applyIfLostAllBonusField;
        
        private int rankingNoField;
        
        private RankingBonusTime rankingBonusTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ApplyIfLostAllBonus {
            get {
                return this.applyIfLostAllBonusField;
            }
            set {
                this.applyIfLostAllBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RankingNo {
            get {
                return this.rankingNoField;
            }
            set {
                this.rankingNoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingBonusTime")]
        public RankingBonusTime RankingBonusTime {
            get {
                return this.rankingBonusTimeField;
            }
            set {
                this.rankingBonusTimeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersDifficultyAndLevel {
        
        private string difficultyNameField;
        
        private string levelNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DifficultyName {
            get {
                return this.difficultyNameField;
            }
            set {
                this.difficultyNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelName {
            get {
                return this.levelNameField;
            }
            set {
                this.levelNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersDifficultyControl {
        
        private string difficultyNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DifficultyName {
            get {
                return this.difficultyNameField;
            }
            set {
                this.difficultyNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersMoveControl {
        
        private string defaultDifficultyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultDifficulty {
            get {
                return this.defaultDifficultyField;
            }
            set {
                this.defaultDifficultyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersPowerUpControl {
        
        private SpaceInvadersPowerUpControlPowerUp powerUpField;
        
        private string nameField;
        
        private SpaceInvadersDifficultyAndLevel[] cannotUseField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PowerUp")]
        public SpaceInvadersPowerUpControlPowerUp PowerUp {
            get {
                return this.powerUpField;
            }
            set {
                this.powerUpField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CannotUse")]
        public SpaceInvadersDifficultyAndLevel[] CannotUse {
            get {
                return this.cannotUseField;
            }
            set {
                this.cannotUseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersPowerUpControlPowerUpNumberInvaders {
        
        private decimal percentageDecreaseField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PercentageDecrease {
            get {
                return this.percentageDecreaseField;
            }
            set {
                this.percentageDecreaseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersPowerUpControlPowerUpShootAll {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersPowerUpControlPowerUpShotPower {
        
        private int numberUsesField;
        
        private decimal percentageIncreaseField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberUses {
            get {
                return this.numberUsesField;
            }
            set {
                this.numberUsesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PercentageIncrease {
            get {
                return this.percentageIncreaseField;
            }
            set {
                this.percentageIncreaseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersShootControl {
        
        private SpaceInvadersShootControlInvadersShot[] invadersShotField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvadersShot")]
        public SpaceInvadersShootControlInvadersShot[] InvadersShot {
            get {
                return this.invadersShotField;
            }
            set {
                this.invadersShotField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpeedBonus {
        
        private System.TimeSpan gracePeriodField;
        
        private System.TimeSpan bonusPeriodField;
        
        private System.TimeSpan maxBonusTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan GracePeriod {
            get {
                return this.gracePeriodField;
            }
            set {
                this.gracePeriodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("GracePeriod")]
        public string GracePeriodForXmlSerialiser {
            get {
                return this.gracePeriodField.ToString();
            }
            set {
                this.gracePeriodField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan BonusPeriod {
            get {
                return this.bonusPeriodField;
            }
            set {
                this.bonusPeriodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("BonusPeriod")]
        public string BonusPeriodForXmlSerialiser {
            get {
                return this.bonusPeriodField.ToString();
            }
            set {
                this.bonusPeriodField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan MaxBonusTime {
            get {
                return this.maxBonusTimeField;
            }
            set {
                this.maxBonusTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaxBonusTime")]
        public string MaxBonusTimeForXmlSerialiser {
            get {
                return this.maxBonusTimeField.ToString();
            }
            set {
                this.maxBonusTimeField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpeedControl {
        
        private NumberPunchedBonusPenalty[] numberPunchedBonusPenaltyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NumberPunchedBonusPenalty")]
        public NumberPunchedBonusPenalty[] NumberPunchedBonusPenalty {
            get {
                return this.numberPunchedBonusPenaltyField;
            }
            set {
                this.numberPunchedBonusPenaltyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpellingCheckControl {
        
        private string wordField;
        
        private SpellingCheckControlIncorrect incorrectField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Word {
            get {
                return this.wordField;
            }
            set {
                this.wordField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Incorrect")]
        public SpellingCheckControlIncorrect Incorrect {
            get {
                return this.incorrectField;
            }
            set {
                this.incorrectField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpellingLetterControl {
        
        private string letterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Letter {
            get {
                return this.letterField;
            }
            set {
                this.letterField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SportsWorldRankingAddRankingControl {
        
        private decimal bonusMultiplierField;
        
        private bool bonusMultiplierFieldSpecified;
        
        private int[] playerField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? BonusMultiplier {
            get {
                if ((this.BonusMultiplierForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.BonusMultiplierForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.BonusMultiplierForXmlSerialiserSpecified = false;
                }
                else {
                    this.BonusMultiplierForXmlSerialiser = value.Value;
                    this.BonusMultiplierForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("BonusMultiplier")]
        public decimal BonusMultiplierForXmlSerialiser {
            get {
                return this.bonusMultiplierField;
            }
            set {
                this.bonusMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BonusMultiplierForXmlSerialiserSpecified {
            get {
                return this.bonusMultiplierFieldSpecified;
            }
            set {
                this.bonusMultiplierFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Player")]
        public int[] Player {
            get {
                return this.playerField;
            }
            set {
                this.playerField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SportsWorldRankingPlayerSelectionControl {
        
        private string sportNameField;
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SportName {
            get {
                return this.sportNameField;
            }
            set {
                this.sportNameField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SportsWorldRankingSettings {
        
        private int maxSportsField;
        
        private bool needSportBeforePlayerField;
        
        private int maxPlayersField;
        
        private SportsWorldRankingSettingsMinimumRequirement minimumRequirementField;
        
        private SportsWorldRankingSport[] sportsWorldRankingSportField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxSports {
            get {
                return this.maxSportsField;
            }
            set {
                this.maxSportsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NeedSportBeforePlayer {
            get {
                return this.needSportBeforePlayerField;
            }
            set {
                this.needSportBeforePlayerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxPlayers {
            get {
                return this.maxPlayersField;
            }
            set {
                this.maxPlayersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MinimumRequirement")]
        public SportsWorldRankingSettingsMinimumRequirement MinimumRequirement {
            get {
                return this.minimumRequirementField;
            }
            set {
                this.minimumRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SportsWorldRankingSport")]
        public SportsWorldRankingSport[] SportsWorldRankingSport {
            get {
                return this.sportsWorldRankingSportField;
            }
            set {
                this.sportsWorldRankingSportField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SportsWorldRankingSport {
        
        private string nameField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private SportsWorldRankingSportWorldNo1 worldNo1Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WorldNo1")]
        public SportsWorldRankingSportWorldNo1 WorldNo1 {
            get {
                return this.worldNo1Field;
            }
            set {
                this.worldNo1Field = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SportsWorldRankingSportSelectionControl {
        
        private string sportNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SportName {
            get {
                return this.sportNameField;
            }
            set {
                this.sportNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class StarControl {
        
        private int starSettingsNumberField;
        
        private bool isResetField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StarSettingsNumber {
            get {
                return this.starSettingsNumberField;
            }
            set {
                this.starSettingsNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsReset {
            get {
                return this.isResetField;
            }
            set {
                this.isResetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class StartSprintControl {
        
        private string manualValueForPreviousCompetitorsField;
        
        private int destinationPointsSetNumberField;
        
        private StartSprintControlCompetitorSprintCount[] competitorSprintCountField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueForPreviousCompetitors {
            get {
                return this.manualValueForPreviousCompetitorsField;
            }
            set {
                this.manualValueForPreviousCompetitorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DestinationPointsSetNumber {
            get {
                return this.destinationPointsSetNumberField;
            }
            set {
                this.destinationPointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CompetitorSprintCount")]
        public StartSprintControlCompetitorSprintCount[] CompetitorSprintCount {
            get {
                return this.competitorSprintCountField;
            }
            set {
                this.competitorSprintCountField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class StartSprintControlCompetitorSprintCount {
        
        private int sprintCountCompetitorField;
        
        private int maxNumberCompetitorsField;
        
        private bool maxNumberCompetitorsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SprintCountCompetitor {
            get {
                return this.sprintCountCompetitorField;
            }
            set {
                this.sprintCountCompetitorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MaxNumberCompetitors {
            get {
                if ((this.MaxNumberCompetitorsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MaxNumberCompetitorsForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MaxNumberCompetitorsForXmlSerialiserSpecified = false;
                }
                else {
                    this.MaxNumberCompetitorsForXmlSerialiser = value.Value;
                    this.MaxNumberCompetitorsForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MaxNumberCompetitors")]
        public int MaxNumberCompetitorsForXmlSerialiser {
            get {
                return this.maxNumberCompetitorsField;
            }
            set {
                this.maxNumberCompetitorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxNumberCompetitorsForXmlSerialiserSpecified {
            get {
                return this.maxNumberCompetitorsFieldSpecified;
            }
            set {
                this.maxNumberCompetitorsFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SuperPowerControl {
        
        private SuperPowerControlSuperPowerCodePurchase superPowerCodePurchaseField;
        
        private SuperPowerControlSuperPowerMissionLocation superPowerMissionLocationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuperPowerCodePurchase")]
        public SuperPowerControlSuperPowerCodePurchase SuperPowerCodePurchase {
            get {
                return this.superPowerCodePurchaseField;
            }
            set {
                this.superPowerCodePurchaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuperPowerMissionLocation")]
        public SuperPowerControlSuperPowerMissionLocation SuperPowerMissionLocation {
            get {
                return this.superPowerMissionLocationField;
            }
            set {
                this.superPowerMissionLocationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TakeoverOrAllianceExtraSkillControl {
        
        private int takeoverSkillField;
        
        private int allianceSkillField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TakeoverSkill {
            get {
                return this.takeoverSkillField;
            }
            set {
                this.takeoverSkillField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AllianceSkill {
            get {
                return this.allianceSkillField;
            }
            set {
                this.allianceSkillField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TakeoverOrAllianceItemControl {
        
        private int numberField;
        
        private bool isAllyField;
        
        private TakeoverOrAllianceItemControlRequiredLevel[] requiredLevelField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private int bonusTakeoverSkillField;
        
        private bool bonusTakeoverSkillFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsAlly {
            get {
                return this.isAllyField;
            }
            set {
                this.isAllyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RequiredLevel")]
        public TakeoverOrAllianceItemControlRequiredLevel[] RequiredLevel {
            get {
                return this.requiredLevelField;
            }
            set {
                this.requiredLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? BonusTakeoverSkill {
            get {
                if ((this.BonusTakeoverSkillForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.BonusTakeoverSkillForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.BonusTakeoverSkillForXmlSerialiserSpecified = false;
                }
                else {
                    this.BonusTakeoverSkillForXmlSerialiser = value.Value;
                    this.BonusTakeoverSkillForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("BonusTakeoverSkill")]
        public int BonusTakeoverSkillForXmlSerialiser {
            get {
                return this.bonusTakeoverSkillField;
            }
            set {
                this.bonusTakeoverSkillField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BonusTakeoverSkillForXmlSerialiserSpecified {
            get {
                return this.bonusTakeoverSkillFieldSpecified;
            }
            set {
                this.bonusTakeoverSkillFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TakeoverOrAllianceItemControlRequiredLevel {
        
        private OpenBand openBandField;
        
        private int levelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TakeoverOrAllianceRoleControl {
        
        private string nameField;
        
        private int allianceSkillField;
        
        private int takeoverSkillField;
        
        private int personalityField;
        
        private TakeoverOrAllianceRoleControlPersonalityPair[] personalityPairField;
        
        private string regionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AllianceSkill {
            get {
                return this.allianceSkillField;
            }
            set {
                this.allianceSkillField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TakeoverSkill {
            get {
                return this.takeoverSkillField;
            }
            set {
                this.takeoverSkillField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Personality {
            get {
                return this.personalityField;
            }
            set {
                this.personalityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PersonalityPair")]
        public TakeoverOrAllianceRoleControlPersonalityPair[] PersonalityPair {
            get {
                return this.personalityPairField;
            }
            set {
                this.personalityPairField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Region {
            get {
                return this.regionField;
            }
            set {
                this.regionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TakeoverOrAllianceRoleControlPersonalityPair {
        
        private string otherNameField;
        
        private int personalityField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OtherName {
            get {
                return this.otherNameField;
            }
            set {
                this.otherNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Personality {
            get {
                return this.personalityField;
            }
            set {
                this.personalityField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TaskIPControl {
        
        private int orderForFinalDipField;
        
        private bool orderForFinalDipFieldSpecified;
        
        private int altOrderForFinalDipField;
        
        private bool altOrderForFinalDipFieldSpecified;
        
        private int taskNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? OrderForFinalDip {
            get {
                if ((this.OrderForFinalDipForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.OrderForFinalDipForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.OrderForFinalDipForXmlSerialiserSpecified = false;
                }
                else {
                    this.OrderForFinalDipForXmlSerialiser = value.Value;
                    this.OrderForFinalDipForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("OrderForFinalDip")]
        public int OrderForFinalDipForXmlSerialiser {
            get {
                return this.orderForFinalDipField;
            }
            set {
                this.orderForFinalDipField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OrderForFinalDipForXmlSerialiserSpecified {
            get {
                return this.orderForFinalDipFieldSpecified;
            }
            set {
                this.orderForFinalDipFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? AltOrderForFinalDip {
            get {
                if ((this.AltOrderForFinalDipForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.AltOrderForFinalDipForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.AltOrderForFinalDipForXmlSerialiserSpecified = false;
                }
                else {
                    this.AltOrderForFinalDipForXmlSerialiser = value.Value;
                    this.AltOrderForFinalDipForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("AltOrderForFinalDip")]
        public int AltOrderForFinalDipForXmlSerialiser {
            get {
                return this.altOrderForFinalDipField;
            }
            set {
                this.altOrderForFinalDipField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AltOrderForFinalDipForXmlSerialiserSpecified {
            get {
                return this.altOrderForFinalDipFieldSpecified;
            }
            set {
                this.altOrderForFinalDipFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TaskNumber {
            get {
                return this.taskNumberField;
            }
            set {
                this.taskNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TaskStartControl {
        
        private int taskNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TaskNumber {
            get {
                return this.taskNumberField;
            }
            set {
                this.taskNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TeamCompositionChangeControl {
        
        private bool changeIfPunchInvalidField;
        
        private int numTeamMembersField;
        
        private TeamCompositionChangeMode changeModeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ChangeIfPunchInvalid {
            get {
                return this.changeIfPunchInvalidField;
            }
            set {
                this.changeIfPunchInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumTeamMembers {
            get {
                return this.numTeamMembersField;
            }
            set {
                this.numTeamMembersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TeamCompositionChangeMode ChangeMode {
            get {
                return this.changeModeField;
            }
            set {
                this.changeModeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TeamSequenceSettings {
        
        private TeamSequenceSettingsMatch matchField;
        
        private TeamSequenceSettingsTotalMatches totalMatchesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Match")]
        public TeamSequenceSettingsMatch Match {
            get {
                return this.matchField;
            }
            set {
                this.matchField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TotalMatches")]
        public TeamSequenceSettingsTotalMatches TotalMatches {
            get {
                return this.totalMatchesField;
            }
            set {
                this.totalMatchesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeBandControl {
        
        private OpenBand openBandField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitAdjustmentControl {
        
        private int timeLimitNumberField;
        
        private TimeControl timeControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TimeLimitNumber {
            get {
                return this.timeLimitNumberField;
            }
            set {
                this.timeLimitNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitBonusOrPenalty {
        
        private bool isBonusField;
        
        private int fromSecondsField;
        
        private int toSecondsField;
        
        private bool toSecondsFieldSpecified;
        
        private int intervalSecondsField;
        
        private bool intervalSecondsFieldSpecified;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private LoseAllBonusPoints[] loseAllBonusPointsField;
        
        private ZeroPoints[] zeroPointsField;
        
        private PointsPercentage[] pointsPercentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsBonus {
            get {
                return this.isBonusField;
            }
            set {
                this.isBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FromSeconds {
            get {
                return this.fromSecondsField;
            }
            set {
                this.fromSecondsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? ToSeconds {
            get {
                if ((this.ToSecondsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ToSecondsForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ToSecondsForXmlSerialiserSpecified = false;
                }
                else {
                    this.ToSecondsForXmlSerialiser = value.Value;
                    this.ToSecondsForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ToSeconds")]
        public int ToSecondsForXmlSerialiser {
            get {
                return this.toSecondsField;
            }
            set {
                this.toSecondsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ToSecondsForXmlSerialiserSpecified {
            get {
                return this.toSecondsFieldSpecified;
            }
            set {
                this.toSecondsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? IntervalSeconds {
            get {
                if ((this.IntervalSecondsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.IntervalSecondsForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.IntervalSecondsForXmlSerialiserSpecified = false;
                }
                else {
                    this.IntervalSecondsForXmlSerialiser = value.Value;
                    this.IntervalSecondsForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("IntervalSeconds")]
        public int IntervalSecondsForXmlSerialiser {
            get {
                return this.intervalSecondsField;
            }
            set {
                this.intervalSecondsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntervalSecondsForXmlSerialiserSpecified {
            get {
                return this.intervalSecondsFieldSpecified;
            }
            set {
                this.intervalSecondsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LoseAllBonusPoints")]
        public LoseAllBonusPoints[] LoseAllBonusPoints {
            get {
                return this.loseAllBonusPointsField;
            }
            set {
                this.loseAllBonusPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ZeroPoints")]
        public ZeroPoints[] ZeroPoints {
            get {
                return this.zeroPointsField;
            }
            set {
                this.zeroPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsPercentage")]
        public PointsPercentage[] PointsPercentage {
            get {
                return this.pointsPercentageField;
            }
            set {
                this.pointsPercentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitDuringControl {
        
        private TimeLimitDuringControlTimeLimit[] timeLimitField;
        
        private string invalidMessageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimit")]
        public TimeLimitDuringControlTimeLimit[] TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InvalidMessage {
            get {
                return this.invalidMessageField;
            }
            set {
                this.invalidMessageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitDuringControlTimeLimit {
        
        private int timeLimitNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TimeLimitNumber {
            get {
                return this.timeLimitNumberField;
            }
            set {
                this.timeLimitNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitFinishControl {
        
        private int timeLimitNumberField;
        
        private string labelField;
        
        private System.TimeSpan? timeLimitField;
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private TimeLimitFinishControlRalriTroPenalty ralriTroPenaltyField;
        
        private TimeLimitFinishControlRanking rankingField;
        
        private TimeBandControl[] timeBandControlField;
        
        private TimeLimitFinishControlFasterThanOtherTimeLimit fasterThanOtherTimeLimitField;
        
        private TimeLimitNotFinishType notFinishField;
        
        private System.TimeSpan notFinishSpecifiedTimeField;
        
        private TimeLimitFinishControlNotStartOrFinishPenalty notStartOrFinishPenaltyField;
        
        private bool startAutomaticallyField;
        
        private string startManualValueNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TimeLimitNumber {
            get {
                return this.timeLimitNumberField;
            }
            set {
                this.timeLimitNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField == null ? null : this.timeLimitField.Value.ToString();
            }
            set {
                this.timeLimitField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitBonusOrPenalty")]
        public TimeLimitBonusOrPenalty[] TimeLimitBonusOrPenalty {
            get {
                return this.timeLimitBonusOrPenaltyField;
            }
            set {
                this.timeLimitBonusOrPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RalriTroPenalty")]
        public TimeLimitFinishControlRalriTroPenalty RalriTroPenalty {
            get {
                return this.ralriTroPenaltyField;
            }
            set {
                this.ralriTroPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Ranking")]
        public TimeLimitFinishControlRanking Ranking {
            get {
                return this.rankingField;
            }
            set {
                this.rankingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeBandControl")]
        public TimeBandControl[] TimeBandControl {
            get {
                return this.timeBandControlField;
            }
            set {
                this.timeBandControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FasterThanOtherTimeLimit")]
        public TimeLimitFinishControlFasterThanOtherTimeLimit FasterThanOtherTimeLimit {
            get {
                return this.fasterThanOtherTimeLimitField;
            }
            set {
                this.fasterThanOtherTimeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TimeLimitNotFinishType NotFinish {
            get {
                return this.notFinishField;
            }
            set {
                this.notFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan NotFinishSpecifiedTime {
            get {
                return this.notFinishSpecifiedTimeField;
            }
            set {
                this.notFinishSpecifiedTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("NotFinishSpecifiedTime")]
        public string NotFinishSpecifiedTimeForXmlSerialiser {
            get {
                return this.notFinishSpecifiedTimeField.ToString();
            }
            set {
                this.notFinishSpecifiedTimeField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NotStartOrFinishPenalty")]
        public TimeLimitFinishControlNotStartOrFinishPenalty NotStartOrFinishPenalty {
            get {
                return this.notStartOrFinishPenaltyField;
            }
            set {
                this.notStartOrFinishPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StartAutomatically {
            get {
                return this.startAutomaticallyField;
            }
            set {
                this.startAutomaticallyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StartManualValueName {
            get {
                return this.startManualValueNameField;
            }
            set {
                this.startManualValueNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitFinishControlRanking {
        
        private RankingTime rankingTimeField;
        
        private int numberDuringControlsRequiredField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingTime")]
        public RankingTime RankingTime {
            get {
                return this.rankingTimeField;
            }
            set {
                this.rankingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberDuringControlsRequired {
            get {
                return this.numberDuringControlsRequiredField;
            }
            set {
                this.numberDuringControlsRequiredField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitStartControl {
        
        private int timeLimitNumberField;
        
        private bool repeatableField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TimeLimitNumber {
            get {
                return this.timeLimitNumberField;
            }
            set {
                this.timeLimitNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Repeatable {
            get {
                return this.repeatableField;
            }
            set {
                this.repeatableField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeSettingsManualBonusPenaltyField {
        
        private bool isPenaltyField;
        
        private string valueField;
        
        private string customOutputGroupField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsPenalty {
            get {
                return this.isPenaltyField;
            }
            set {
                this.isPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeoutTotalSettings {
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private System.TimeSpan limitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitBonusOrPenalty")]
        public TimeLimitBonusOrPenalty[] TimeLimitBonusOrPenalty {
            get {
                return this.timeLimitBonusOrPenaltyField;
            }
            set {
                this.timeLimitBonusOrPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Limit {
            get {
                return this.limitField;
            }
            set {
                this.limitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Limit")]
        public string LimitForXmlSerialiser {
            get {
                return this.limitField.ToString();
            }
            set {
                this.limitField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TopTrumpControl {
        
        private string cardNameField;
        
        private string categoryField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CardName {
            get {
                return this.cardNameField;
            }
            set {
                this.cardNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceEtapeControl {
        
        private string etapeNameField;
        
        private string etapeChoiceField;
        
        private TourDeFranceEtapeControlRider[] riderField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EtapeName {
            get {
                return this.etapeNameField;
            }
            set {
                this.etapeNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EtapeChoice {
            get {
                return this.etapeChoiceField;
            }
            set {
                this.etapeChoiceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Rider")]
        public TourDeFranceEtapeControlRider[] Rider {
            get {
                return this.riderField;
            }
            set {
                this.riderField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceEtapeControlRider {
        
        private TourDeFranceRiderIdentfier tourDeFranceRiderIdentfierField;
        
        private TourDeFranceEtapeControlRiderScore[] scoreField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TourDeFranceRiderIdentfier")]
        public TourDeFranceRiderIdentfier TourDeFranceRiderIdentfier {
            get {
                return this.tourDeFranceRiderIdentfierField;
            }
            set {
                this.tourDeFranceRiderIdentfierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Score")]
        public TourDeFranceEtapeControlRiderScore[] Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceEtapeControlRiderScore {
        
        private string pointsTypeField;
        
        private decimal pointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PointsType {
            get {
                return this.pointsTypeField;
            }
            set {
                this.pointsTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceRiderControl {
        
        private string riderTypeField;
        
        private string riderNameField;
        
        private TourDeFranceRiderControlSkill[] skillField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RiderType {
            get {
                return this.riderTypeField;
            }
            set {
                this.riderTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RiderName {
            get {
                return this.riderNameField;
            }
            set {
                this.riderNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Skill")]
        public TourDeFranceRiderControlSkill[] Skill {
            get {
                return this.skillField;
            }
            set {
                this.skillField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceRiderControlSkill {
        
        private string pointsTypeField;
        
        private decimal percentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PointsType {
            get {
                return this.pointsTypeField;
            }
            set {
                this.pointsTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceRiderIdentfier {
        
        private string riderTypeField;
        
        private int riderNumberWithinTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RiderType {
            get {
                return this.riderTypeField;
            }
            set {
                this.riderTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RiderNumberWithinType {
            get {
                return this.riderNumberWithinTypeField;
            }
            set {
                this.riderNumberWithinTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettings {
        
        private TourDeFranceSettingsCompetition[] competitionField;
        
        private TourDeFranceSettingsRiderRequired[] riderRequiredField;
        
        private System.TimeSpan? riderSelectionAutomaticAtField;
        
        private TourDeFranceSettingsRecovery recoveryField;
        
        private System.TimeSpan? loseAllAtField;
        
        private string pointsFormatField;
        
        private TourDeFranceSettingsSponsorshipPoint[] sponsorshipPointField;
        
        private decimal leadRiderPercentageField;
        
        private bool leadRiderPercentageFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Competition")]
        public TourDeFranceSettingsCompetition[] Competition {
            get {
                return this.competitionField;
            }
            set {
                this.competitionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RiderRequired")]
        public TourDeFranceSettingsRiderRequired[] RiderRequired {
            get {
                return this.riderRequiredField;
            }
            set {
                this.riderRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? RiderSelectionAutomaticAt {
            get {
                return this.riderSelectionAutomaticAtField;
            }
            set {
                this.riderSelectionAutomaticAtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("RiderSelectionAutomaticAt")]
        public string RiderSelectionAutomaticAtForXmlSerialiser {
            get {
                return this.riderSelectionAutomaticAtField == null ? null : this.riderSelectionAutomaticAtField.Value.ToString();
            }
            set {
                this.riderSelectionAutomaticAtField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Recovery")]
        public TourDeFranceSettingsRecovery Recovery {
            get {
                return this.recoveryField;
            }
            set {
                this.recoveryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? LoseAllAt {
            get {
                return this.loseAllAtField;
            }
            set {
                this.loseAllAtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("LoseAllAt")]
        public string LoseAllAtForXmlSerialiser {
            get {
                return this.loseAllAtField == null ? null : this.loseAllAtField.Value.ToString();
            }
            set {
                this.loseAllAtField = string.IsNullOrEmpty(value) ? (System.TimeSpan?)null : System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PointsFormat {
            get {
                return this.pointsFormatField;
            }
            set {
                this.pointsFormatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SponsorshipPoint")]
        public TourDeFranceSettingsSponsorshipPoint[] SponsorshipPoint {
            get {
                return this.sponsorshipPointField;
            }
            set {
                this.sponsorshipPointField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? LeadRiderPercentage {
            get {
                if ((this.LeadRiderPercentageForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.LeadRiderPercentageForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.LeadRiderPercentageForXmlSerialiserSpecified = false;
                }
                else {
                    this.LeadRiderPercentageForXmlSerialiser = value.Value;
                    this.LeadRiderPercentageForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("LeadRiderPercentage")]
        public decimal LeadRiderPercentageForXmlSerialiser {
            get {
                return this.leadRiderPercentageField;
            }
            set {
                this.leadRiderPercentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LeadRiderPercentageForXmlSerialiserSpecified {
            get {
                return this.leadRiderPercentageFieldSpecified;
            }
            set {
                this.leadRiderPercentageFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsCompetition {
        
        private string competitionNameField;
        
        private RankingPoints rankingPointsField;
        
        private string pointsTypeField;
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CompetitionName {
            get {
                return this.competitionNameField;
            }
            set {
                this.competitionNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingPoints")]
        public RankingPoints RankingPoints {
            get {
                return this.rankingPointsField;
            }
            set {
                this.rankingPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PointsType {
            get {
                return this.pointsTypeField;
            }
            set {
                this.pointsTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Individual", typeof(TourDeFranceSettingsCompetitionIndividual))]
        [System.Xml.Serialization.XmlElementAttribute("Team", typeof(TourDeFranceSettingsCompetitionTeam))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsCompetitionIndividual {
        
        private TourDeFranceRiderIdentfier tourDeFranceRiderIdentfierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TourDeFranceRiderIdentfier")]
        public TourDeFranceRiderIdentfier TourDeFranceRiderIdentfier {
            get {
                return this.tourDeFranceRiderIdentfierField;
            }
            set {
                this.tourDeFranceRiderIdentfierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsCompetitionTeam {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsRiderRequired {
        
        private string riderTypeField;
        
        private TourDeFranceSettingsRiderRequiredPenalty[] penaltyField;
        
        private bool canBeLeadRiderField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RiderType {
            get {
                return this.riderTypeField;
            }
            set {
                this.riderTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Penalty")]
        public TourDeFranceSettingsRiderRequiredPenalty[] Penalty {
            get {
                return this.penaltyField;
            }
            set {
                this.penaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CanBeLeadRider {
            get {
                return this.canBeLeadRiderField;
            }
            set {
                this.canBeLeadRiderField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsRiderRequiredPenalty {
        
        private bool perRiderField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerRider {
            get {
                return this.perRiderField;
            }
            set {
                this.perRiderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsSponsorshipPoint {
        
        private string sponsorshipPointNameField;
        
        private TourDeFranceSettingsSponsorshipPointPenalty penaltyField;
        
        private string descriptionField;
        
        private TourDeFranceSettingsSponsorshipPointEtape[] etapeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SponsorshipPointName {
            get {
                return this.sponsorshipPointNameField;
            }
            set {
                this.sponsorshipPointNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Penalty")]
        public TourDeFranceSettingsSponsorshipPointPenalty Penalty {
            get {
                return this.penaltyField;
            }
            set {
                this.penaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Etape")]
        public TourDeFranceSettingsSponsorshipPointEtape[] Etape {
            get {
                return this.etapeField;
            }
            set {
                this.etapeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsSponsorshipPointEtape {
        
        private TourDeFranceSettingsSponsorshipPointEtapeRider[] riderField;
        
        private int visitNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Rider")]
        public TourDeFranceSettingsSponsorshipPointEtapeRider[] Rider {
            get {
                return this.riderField;
            }
            set {
                this.riderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VisitNumber {
            get {
                return this.visitNumberField;
            }
            set {
                this.visitNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsSponsorshipPointEtapeRider {
        
        private decimal percentageField;
        
        private TourDeFranceRiderIdentfier tourDeFranceRiderIdentfierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TourDeFranceRiderIdentfier")]
        public TourDeFranceRiderIdentfier TourDeFranceRiderIdentfier {
            get {
                return this.tourDeFranceRiderIdentfierField;
            }
            set {
                this.tourDeFranceRiderIdentfierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSponsorshipControl {
        
        private string sponsorshipPointNameField;
        
        private bool isPenaltyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SponsorshipPointName {
            get {
                return this.sponsorshipPointNameField;
            }
            set {
                this.sponsorshipPointNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsPenalty {
            get {
                return this.isPenaltyField;
            }
            set {
                this.isPenaltyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureEscapeCheck {
        
        private int zoneField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Zone {
            get {
                return this.zoneField;
            }
            set {
                this.zoneField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureEscapeSettings {
        
        private int numberOfZonesField;
        
        private System.TimeSpan outOfOrderPenaltyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberOfZones {
            get {
                return this.numberOfZonesField;
            }
            set {
                this.numberOfZonesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan OutOfOrderPenalty {
            get {
                return this.outOfOrderPenaltyField;
            }
            set {
                this.outOfOrderPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("OutOfOrderPenalty")]
        public string OutOfOrderPenaltyForXmlSerialiser {
            get {
                return this.outOfOrderPenaltyField.ToString();
            }
            set {
                this.outOfOrderPenaltyField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShip {
        
        private string nationField;
        
        private TreasureShipTreasure[] treasureShipTreasureField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Nation {
            get {
                return this.nationField;
            }
            set {
                this.nationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TreasureShipTreasure")]
        public TreasureShipTreasure[] TreasureShipTreasure {
            get {
                return this.treasureShipTreasureField;
            }
            set {
                this.treasureShipTreasureField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipAtWarWith {
        
        private string nationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Nation {
            get {
                return this.nationField;
            }
            set {
                this.nationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipBuriedDrop {
        
        private decimal bpField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Bp {
            get {
                return this.bpField;
            }
            set {
                this.bpField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipBuriedPickUp {
        
        private decimal bpField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Bp {
            get {
                return this.bpField;
            }
            set {
                this.bpField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipFinishDropOff {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipNation {
        
        private string nationField;
        
        private TreasureShipAtWarWith[] treasureShipAtWarWithField;
        
        private decimal atWarWithTreasureBonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Nation {
            get {
                return this.nationField;
            }
            set {
                this.nationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TreasureShipAtWarWith")]
        public TreasureShipAtWarWith[] TreasureShipAtWarWith {
            get {
                return this.treasureShipAtWarWithField;
            }
            set {
                this.treasureShipAtWarWithField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal AtWarWithTreasureBonus {
            get {
                return this.atWarWithTreasureBonusField;
            }
            set {
                this.atWarWithTreasureBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipSettings {
        
        private int initialCapacityField;
        
        private string allegianceWordField;
        
        private System.TimeSpan allegianceAttackPenaltySubsequentField;
        
        private System.TimeSpan allegianceAttackPenaltyField;
        
        private int offloadedPointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InitialCapacity {
            get {
                return this.initialCapacityField;
            }
            set {
                this.initialCapacityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AllegianceWord {
            get {
                return this.allegianceWordField;
            }
            set {
                this.allegianceWordField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan AllegianceAttackPenaltySubsequent {
            get {
                return this.allegianceAttackPenaltySubsequentField;
            }
            set {
                this.allegianceAttackPenaltySubsequentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("AllegianceAttackPenaltySubsequent")]
        public string AllegianceAttackPenaltySubsequentForXmlSerialiser {
            get {
                return this.allegianceAttackPenaltySubsequentField.ToString();
            }
            set {
                this.allegianceAttackPenaltySubsequentField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan AllegianceAttackPenalty {
            get {
                return this.allegianceAttackPenaltyField;
            }
            set {
                this.allegianceAttackPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("AllegianceAttackPenalty")]
        public string AllegianceAttackPenaltyForXmlSerialiser {
            get {
                return this.allegianceAttackPenaltyField.ToString();
            }
            set {
                this.allegianceAttackPenaltyField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OffloadedPointsSetNumber {
            get {
                return this.offloadedPointsSetNumberField;
            }
            set {
                this.offloadedPointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipTeamShip {
        
        private string nationField;
        
        private TreasureShipTreasure[] treasureShipTreasureField;
        
        private int capacityField;
        
        private string typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Nation {
            get {
                return this.nationField;
            }
            set {
                this.nationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TreasureShipTreasure")]
        public TreasureShipTreasure[] TreasureShipTreasure {
            get {
                return this.treasureShipTreasureField;
            }
            set {
                this.treasureShipTreasureField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Capacity {
            get {
                return this.capacityField;
            }
            set {
                this.capacityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TreasureShipTreasure {
        
        private OpenBand openBandField;
        
        private decimal amountField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TribePointSettingsAverageDipCountPerTeam {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TribePointSettingsAverageTimes {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckDeliveryControl {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private string goodRequiredField;
        
        private decimal weightField;
        
        private bool weightFieldSpecified;
        
        private int mileageField;
        
        private bool mileageFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GoodRequired {
            get {
                return this.goodRequiredField;
            }
            set {
                this.goodRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Weight {
            get {
                if ((this.WeightForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.WeightForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.WeightForXmlSerialiserSpecified = false;
                }
                else {
                    this.WeightForXmlSerialiser = value.Value;
                    this.WeightForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Weight")]
        public decimal WeightForXmlSerialiser {
            get {
                return this.weightField;
            }
            set {
                this.weightField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WeightForXmlSerialiserSpecified {
            get {
                return this.weightFieldSpecified;
            }
            set {
                this.weightFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Mileage {
            get {
                if ((this.MileageForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MileageForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MileageForXmlSerialiserSpecified = false;
                }
                else {
                    this.MileageForXmlSerialiser = value.Value;
                    this.MileageForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Mileage")]
        public int MileageForXmlSerialiser {
            get {
                return this.mileageField;
            }
            set {
                this.mileageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MileageForXmlSerialiserSpecified {
            get {
                return this.mileageFieldSpecified;
            }
            set {
                this.mileageFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckDepotControl {
        
        private string truckTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TruckType {
            get {
                return this.truckTypeField;
            }
            set {
                this.truckTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckLowBridgeControl {
        
        private string truckTypeField;
        
        private TimeControl timeControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TruckType {
            get {
                return this.truckTypeField;
            }
            set {
                this.truckTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckSettings {
        
        private bool perCardField;
        
        private bool multipleCargoAllowedField;
        
        private string goodsNameField;
        
        private bool overWeightCargoLostField;
        
        private TruckType[] truckTypeField;
        
        private string weightUnitField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private string startWithTruckField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MultipleCargoAllowed {
            get {
                return this.multipleCargoAllowedField;
            }
            set {
                this.multipleCargoAllowedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GoodsName {
            get {
                return this.goodsNameField;
            }
            set {
                this.goodsNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OverWeightCargoLost {
            get {
                return this.overWeightCargoLostField;
            }
            set {
                this.overWeightCargoLostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TruckType")]
        public TruckType[] TruckType {
            get {
                return this.truckTypeField;
            }
            set {
                this.truckTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WeightUnit {
            get {
                return this.weightUnitField;
            }
            set {
                this.weightUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StartWithTruck {
            get {
                return this.startWithTruckField;
            }
            set {
                this.startWithTruckField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckStopControl {
        
        private bool fuelField;
        
        private bool restField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Fuel {
            get {
                return this.fuelField;
            }
            set {
                this.fuelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Rest {
            get {
                return this.restField;
            }
            set {
                this.restField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckType {
        
        private decimal weightMinField;
        
        private decimal weightMaxField;
        
        private string nameField;
        
        private int fuelRequirementField;
        
        private int restRequirementField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal WeightMin {
            get {
                return this.weightMinField;
            }
            set {
                this.weightMinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal WeightMax {
            get {
                return this.weightMaxField;
            }
            set {
                this.weightMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FuelRequirement {
            get {
                return this.fuelRequirementField;
            }
            set {
                this.fuelRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RestRequirement {
            get {
                return this.restRequirementField;
            }
            set {
                this.restRequirementField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckWarehouseControl {
        
        private TruckWarehouseWeightBand[] truckWarehouseWeightBandField;
        
        private string goodTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TruckWarehouseWeightBand")]
        public TruckWarehouseWeightBand[] TruckWarehouseWeightBand {
            get {
                return this.truckWarehouseWeightBandField;
            }
            set {
                this.truckWarehouseWeightBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GoodType {
            get {
                return this.goodTypeField;
            }
            set {
                this.goodTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TruckWarehouseWeightBand {
        
        private OpenBand openBandField;
        
        private decimal weightField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Weight {
            get {
                return this.weightField;
            }
            set {
                this.weightField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WallControl {
        
        private string resourceLocationField;
        
        private string wallNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceLocation {
            get {
                return this.resourceLocationField;
            }
            set {
                this.resourceLocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WallName {
            get {
                return this.wallNameField;
            }
            set {
                this.wallNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WallResourceControl {
        
        private bool uniquePickupField;
        
        private string resourceLocationField;
        
        private WallResourceControlResource[] resourceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UniquePickup {
            get {
                return this.uniquePickupField;
            }
            set {
                this.uniquePickupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceLocation {
            get {
                return this.resourceLocationField;
            }
            set {
                this.resourceLocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Resource")]
        public WallResourceControlResource[] Resource {
            get {
                return this.resourceField;
            }
            set {
                this.resourceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WallResourceControlResource {
        
        private string resourceNameField;
        
        private int valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceName {
            get {
                return this.resourceNameField;
            }
            set {
                this.resourceNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelFlowControl {
        
        private bool additionalField;
        
        private int reservoirNumberField;
        
        private decimal valueField;
        
        private int changeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Additional {
            get {
                return this.additionalField;
            }
            set {
                this.additionalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ReservoirNumber {
            get {
                return this.reservoirNumberField;
            }
            set {
                this.reservoirNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Change {
            get {
                return this.changeField;
            }
            set {
                this.changeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelPumpControl {
        
        private int reservoirNumberField;
        
        private bool flowOnField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ReservoirNumber {
            get {
                return this.reservoirNumberField;
            }
            set {
                this.reservoirNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FlowOn {
            get {
                return this.flowOnField;
            }
            set {
                this.flowOnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettings {
        
        private int startMinutesField;
        
        private WaterLevelSettingsReservoir[] reservoirField;
        
        private int changeLevelMinutesField;
        
        private int endMinutesField;
        
        private int pointsSetNumberFeedFromField;
        
        private bool pointsSetNumberFeedFromFieldSpecified;
        
        private bool monitoringStopsAtFinishField;
        
        private WaterLevelSettingsFinalValues finalValuesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StartMinutes {
            get {
                return this.startMinutesField;
            }
            set {
                this.startMinutesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Reservoir")]
        public WaterLevelSettingsReservoir[] Reservoir {
            get {
                return this.reservoirField;
            }
            set {
                this.reservoirField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ChangeLevelMinutes {
            get {
                return this.changeLevelMinutesField;
            }
            set {
                this.changeLevelMinutesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EndMinutes {
            get {
                return this.endMinutesField;
            }
            set {
                this.endMinutesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? PointsSetNumberFeedFrom {
            get {
                if ((this.PointsSetNumberFeedFromForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.PointsSetNumberFeedFromForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.PointsSetNumberFeedFromForXmlSerialiserSpecified = false;
                }
                else {
                    this.PointsSetNumberFeedFromForXmlSerialiser = value.Value;
                    this.PointsSetNumberFeedFromForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("PointsSetNumberFeedFrom")]
        public int PointsSetNumberFeedFromForXmlSerialiser {
            get {
                return this.pointsSetNumberFeedFromField;
            }
            set {
                this.pointsSetNumberFeedFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PointsSetNumberFeedFromForXmlSerialiserSpecified {
            get {
                return this.pointsSetNumberFeedFromFieldSpecified;
            }
            set {
                this.pointsSetNumberFeedFromFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MonitoringStopsAtFinish {
            get {
                return this.monitoringStopsAtFinishField;
            }
            set {
                this.monitoringStopsAtFinishField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FinalValues")]
        public WaterLevelSettingsFinalValues FinalValues {
            get {
                return this.finalValuesField;
            }
            set {
                this.finalValuesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettingsReservoir {
        
        private int numberField;
        
        private WaterLevelSettingsReservoirLevelMonitoringPoint[] levelMonitoringPointField;
        
        private decimal startingLevelField;
        
        private decimal startingFlowRateField;
        
        private bool startingPumpOnField;
        
        private string nameField;
        
        private WaterLevelSettingsReservoirLevelMonitoredAtZeroPenalty levelMonitoredAtZeroPenaltyField;
        
        private WaterLevelSettingsReservoirChange[] changeField;
        
        private WaterLevelSettingsReservoirWaterLevelMonitoringPoint[] waterLevelMonitoringPointField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private WaterLevelSettingsReservoirWaterInflowValue[] waterInflowValueField;
        
        private int minFlowRateOutField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LevelMonitoringPoint")]
        public WaterLevelSettingsReservoirLevelMonitoringPoint[] LevelMonitoringPoint {
            get {
                return this.levelMonitoringPointField;
            }
            set {
                this.levelMonitoringPointField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal StartingLevel {
            get {
                return this.startingLevelField;
            }
            set {
                this.startingLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal StartingFlowRate {
            get {
                return this.startingFlowRateField;
            }
            set {
                this.startingFlowRateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StartingPumpOn {
            get {
                return this.startingPumpOnField;
            }
            set {
                this.startingPumpOnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LevelMonitoredAtZeroPenalty")]
        public WaterLevelSettingsReservoirLevelMonitoredAtZeroPenalty LevelMonitoredAtZeroPenalty {
            get {
                return this.levelMonitoredAtZeroPenaltyField;
            }
            set {
                this.levelMonitoredAtZeroPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Change")]
        public WaterLevelSettingsReservoirChange[] Change {
            get {
                return this.changeField;
            }
            set {
                this.changeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WaterLevelMonitoringPoint")]
        public WaterLevelSettingsReservoirWaterLevelMonitoringPoint[] WaterLevelMonitoringPoint {
            get {
                return this.waterLevelMonitoringPointField;
            }
            set {
                this.waterLevelMonitoringPointField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WaterInflowValue")]
        public WaterLevelSettingsReservoirWaterInflowValue[] WaterInflowValue {
            get {
                return this.waterInflowValueField;
            }
            set {
                this.waterInflowValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinFlowRateOut {
            get {
                return this.minFlowRateOutField;
            }
            set {
                this.minFlowRateOutField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettingsReservoirChange {
        
        private int minutesField;
        
        private decimal valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Minutes {
            get {
                return this.minutesField;
            }
            set {
                this.minutesField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettingsReservoirLevelMonitoringPoint {
        
        private WaterLevelSettingsReservoirLevelMonitoringPointLevel[] levelField;
        
        private int minutesField;
        
        private decimal finalValueForMultiplyingField;
        
        private bool finalValueForMultiplyingFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Level")]
        public WaterLevelSettingsReservoirLevelMonitoringPointLevel[] Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Minutes {
            get {
                return this.minutesField;
            }
            set {
                this.minutesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? FinalValueForMultiplying {
            get {
                if ((this.FinalValueForMultiplyingForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.FinalValueForMultiplyingForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.FinalValueForMultiplyingForXmlSerialiserSpecified = false;
                }
                else {
                    this.FinalValueForMultiplyingForXmlSerialiser = value.Value;
                    this.FinalValueForMultiplyingForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FinalValueForMultiplying")]
        public decimal FinalValueForMultiplyingForXmlSerialiser {
            get {
                return this.finalValueForMultiplyingField;
            }
            set {
                this.finalValueForMultiplyingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FinalValueForMultiplyingForXmlSerialiserSpecified {
            get {
                return this.finalValueForMultiplyingFieldSpecified;
            }
            set {
                this.finalValueForMultiplyingFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettingsReservoirLevelMonitoringPointLevel {
        
        private decimal toField;
        
        private decimal fromField;
        
        private string descriptionField;
        
        private decimal finalMultiplierField;
        
        private bool finalMultiplierFieldSpecified;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal From {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? FinalMultiplier {
            get {
                if ((this.FinalMultiplierForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.FinalMultiplierForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.FinalMultiplierForXmlSerialiserSpecified = false;
                }
                else {
                    this.FinalMultiplierForXmlSerialiser = value.Value;
                    this.FinalMultiplierForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FinalMultiplier")]
        public decimal FinalMultiplierForXmlSerialiser {
            get {
                return this.finalMultiplierField;
            }
            set {
                this.finalMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FinalMultiplierForXmlSerialiserSpecified {
            get {
                return this.finalMultiplierFieldSpecified;
            }
            set {
                this.finalMultiplierFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettingsReservoirWaterLevelMonitoringPoint {
        
        private int minutesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Minutes {
            get {
                return this.minutesField;
            }
            set {
                this.minutesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ZeroPoints {
        
        private int pointsSetNumberField;
        
        private bool setLostAllBonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SetLostAllBonus {
            get {
                return this.setLostAllBonusField;
            }
            set {
                this.setLostAllBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class BoggleSettingsNumberOfWordsBonus {
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private string labelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CarRaceSeriesSettingsRaceOrderToNumberCarsRequired {
        
        private int raceOrderFromField;
        
        private int raceOrderToField;
        
        private int minimumNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RaceOrderFrom {
            get {
                return this.raceOrderFromField;
            }
            set {
                this.raceOrderFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RaceOrderTo {
            get {
                return this.raceOrderToField;
            }
            set {
                this.raceOrderToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinimumNumber {
            get {
                return this.minimumNumberField;
            }
            set {
                this.minimumNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CarRaceSeriesSettingsRefuelRequirement {
        
        private int numberRacesBeforeRefuelField;
        
        private decimal percentageNotRefuelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberRacesBeforeRefuel {
            get {
                return this.numberRacesBeforeRefuelField;
            }
            set {
                this.numberRacesBeforeRefuelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PercentageNotRefuel {
            get {
                return this.percentageNotRefuelField;
            }
            set {
                this.percentageNotRefuelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class CommodityDeliveryControlCommodityNothingToDeliver {
        
        private string noteField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupControlControlGroupLimitVisits {
        
        private int maxVisitsField;
        
        private string tooManyVisitsNoteField;
        
        private bool countInvalidVisitsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxVisits {
            get {
                return this.maxVisitsField;
            }
            set {
                this.maxVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TooManyVisitsNote {
            get {
                return this.tooManyVisitsNoteField;
            }
            set {
                this.tooManyVisitsNoteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CountInvalidVisits {
            get {
                return this.countInvalidVisitsField;
            }
            set {
                this.countInvalidVisitsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupControlControlGroupMaxPointsOnly {
        
        private int pointsField;
        
        private bool forMaxUseAbsValueField;
        
        private int pointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ForMaxUseAbsValue {
            get {
                return this.forMaxUseAbsValueField;
            }
            set {
                this.forMaxUseAbsValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupControlControlGroupMaxTimeBonusOnly {
        
        private System.TimeSpan timeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.ToString();
            }
            set {
                this.timeField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupControlControlGroupNoImmediateRevisit {
        
        private bool perTeamField;
        
        private bool invalidVisitsDontResetField;
        
        private bool perCardField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerTeam {
            get {
                return this.perTeamField;
            }
            set {
                this.perTeamField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool InvalidVisitsDontReset {
            get {
                return this.invalidVisitsDontResetField;
            }
            set {
                this.invalidVisitsDontResetField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PerCard {
            get {
                return this.perCardField;
            }
            set {
                this.perCardField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ControlGroupControlControlGroupTotalPoints {
        
        private int pointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelSettingsPeriod {
        
        private System.TimeSpan elapsedAtEndField;
        
        private FoodLevelSettingsPeriodStillOpenAtEnd stillOpenAtEndField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan ElapsedAtEnd {
            get {
                return this.elapsedAtEndField;
            }
            set {
                this.elapsedAtEndField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ElapsedAtEnd")]
        public string ElapsedAtEndForXmlSerialiser {
            get {
                return this.elapsedAtEndField.ToString();
            }
            set {
                this.elapsedAtEndField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("StillOpenAtEnd")]
        public FoodLevelSettingsPeriodStillOpenAtEnd StillOpenAtEnd {
            get {
                return this.stillOpenAtEndField;
            }
            set {
                this.stillOpenAtEndField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelSettingsRestaurantPeriod {
        
        private int foodConsumptionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FoodConsumption {
            get {
                return this.foodConsumptionField;
            }
            set {
                this.foodConsumptionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class GolfRankingSettingsRoundIncomplete {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsHorseNutrition {
        
        private int numberField;
        
        private decimal formChangeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal FormChange {
            get {
                return this.formChangeField;
            }
            set {
                this.formChangeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRaceOtherTeams {
        
        private string descriptionField;
        
        private RankingPoints rankingPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingPoints")]
        public RankingPoints RankingPoints {
            get {
                return this.rankingPointsField;
            }
            set {
                this.rankingPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRaceVirtualOppostion {
        
        private HorseRacingSettingsRaceVirtualOppostionNutritionToGuaranteeWin nutritionToGuaranteeWinField;
        
        private HorseRacingSettingsRaceVirtualOppostionHorse[] horseField;
        
        private HorseRacingSettingsRaceVirtualOppostionBonus[] bonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NutritionToGuaranteeWin")]
        public HorseRacingSettingsRaceVirtualOppostionNutritionToGuaranteeWin NutritionToGuaranteeWin {
            get {
                return this.nutritionToGuaranteeWinField;
            }
            set {
                this.nutritionToGuaranteeWinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Horse")]
        public HorseRacingSettingsRaceVirtualOppostionHorse[] Horse {
            get {
                return this.horseField;
            }
            set {
                this.horseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Bonus")]
        public HorseRacingSettingsRaceVirtualOppostionBonus[] Bonus {
            get {
                return this.bonusField;
            }
            set {
                this.bonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HuntingSettingsMinTimeBetweenHunts {
        
        private System.TimeSpan minTimeField;
        
        private string noteField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan MinTime {
            get {
                return this.minTimeField;
            }
            set {
                this.minTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MinTime")]
        public string MinTimeForXmlSerialiser {
            get {
                return this.minTimeField.ToString();
            }
            set {
                this.minTimeField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapAllCompleteOneLap {
        
        private LapCourseLapAllCompleteOneLapBonus bonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Bonus")]
        public LapCourseLapAllCompleteOneLapBonus Bonus {
            get {
                return this.bonusField;
            }
            set {
                this.bonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapComplete {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapEstimateSettings {
        
        private int minLapsBeforeBonusField;
        
        private bool minLapsBeforeBonusFieldSpecified;
        
        private System.TimeSpan bonusPerLapField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MinLapsBeforeBonus {
            get {
                if ((this.MinLapsBeforeBonusForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.MinLapsBeforeBonusForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.MinLapsBeforeBonusForXmlSerialiserSpecified = false;
                }
                else {
                    this.MinLapsBeforeBonusForXmlSerialiser = value.Value;
                    this.MinLapsBeforeBonusForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MinLapsBeforeBonus")]
        public int MinLapsBeforeBonusForXmlSerialiser {
            get {
                return this.minLapsBeforeBonusField;
            }
            set {
                this.minLapsBeforeBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinLapsBeforeBonusForXmlSerialiserSpecified {
            get {
                return this.minLapsBeforeBonusFieldSpecified;
            }
            set {
                this.minLapsBeforeBonusFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan BonusPerLap {
            get {
                return this.bonusPerLapField;
            }
            set {
                this.bonusPerLapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("BonusPerLap")]
        public string BonusPerLapForXmlSerialiser {
            get {
                return this.bonusPerLapField.ToString();
            }
            set {
                this.bonusPerLapField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapFastestLapRanking {
        
        private RankingTime rankingTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RankingTime")]
        public RankingTime RankingTime {
            get {
                return this.rankingTimeField;
            }
            set {
                this.rankingTimeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapFinishedButNotComplete {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapMustDoOneEachBeforeSecondLaps {
        
        private LapCourseLapMustDoOneEachBeforeSecondLapsPenalty penaltyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Penalty")]
        public LapCourseLapMustDoOneEachBeforeSecondLapsPenalty Penalty {
            get {
                return this.penaltyField;
            }
            set {
                this.penaltyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapStartedButNotComplete {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LeagueSettingsLeague {
        
        private LeagueLevel leagueLevelField;
        
        private LeagueSettingsLeagueFixture[] fixtureField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LeagueLevel")]
        public LeagueLevel LeagueLevel {
            get {
                return this.leagueLevelField;
            }
            set {
                this.leagueLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Fixture")]
        public LeagueSettingsLeagueFixture[] Fixture {
            get {
                return this.fixtureField;
            }
            set {
                this.fixtureField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LoyaltyCardSettingsTier {
        
        private LeagueLevel leagueLevelField;
        
        private BonusPenaltyRange[] collectibleBonusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LeagueLevel")]
        public LeagueLevel LeagueLevel {
            get {
                return this.leagueLevelField;
            }
            set {
                this.leagueLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CollectibleBonus")]
        public BonusPenaltyRange[] CollectibleBonus {
            get {
                return this.collectibleBonusField;
            }
            set {
                this.collectibleBonusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class MultiplierTimeBandsMultiplierTimeBand {
        
        private OpenBand openBandField;
        
        private MultiplierControl multiplierControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MultiplierControl")]
        public MultiplierControl MultiplierControl {
            get {
                return this.multiplierControlField;
            }
            set {
                this.multiplierControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PhaseControlPhaseChange {
        
        private PhaseControlPhaseChangeSuccess successField;
        
        private int phaseNumberToField;
        
        private string noteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Success")]
        public PhaseControlPhaseChangeSuccess Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PhaseNumberTo {
            get {
                return this.phaseNumberToField;
            }
            set {
                this.phaseNumberToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PhaseControlTimeLimitFinish {
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private System.TimeSpan timeLimitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimitBonusOrPenalty")]
        public TimeLimitBonusOrPenalty[] TimeLimitBonusOrPenalty {
            get {
                return this.timeLimitBonusOrPenaltyField;
            }
            set {
                this.timeLimitBonusOrPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField.ToString();
            }
            set {
                this.timeLimitField = System.TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PlayingCard {
        
        private PlayingCardSuit suitField;
        
        private PlayingCardRank rankField;
        
        private OpenBand openBandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PlayingCardSuit Suit {
            get {
                return this.suitField;
            }
            set {
                this.suitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PlayingCardRank Rank {
            get {
                return this.rankField;
            }
            set {
                this.rankField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsBandControl {
        
        private OpenBand openBandField;
        
        private PointsControl[] pointsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OpenBand")]
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl[] PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PointsTransferControlRangeCap {
        
        private decimal capPointsField;
        
        private bool capPointsFieldSpecified;
        
        private bool keepExcessField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? CapPoints {
            get {
                if ((this.CapPointsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.CapPointsForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.CapPointsForXmlSerialiserSpecified = false;
                }
                else {
                    this.CapPointsForXmlSerialiser = value.Value;
                    this.CapPointsForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("CapPoints")]
        public decimal CapPointsForXmlSerialiser {
            get {
                return this.capPointsField;
            }
            set {
                this.capPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CapPointsForXmlSerialiserSpecified {
            get {
                return this.capPointsFieldSpecified;
            }
            set {
                this.capPointsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool KeepExcess {
            get {
                return this.keepExcessField;
            }
            set {
                this.keepExcessField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioControlPortfolioRolePurchase {
        
        private PortfolioControlPortfolioRolePurchasePortfolioRoleToBuyPercentage[] portfolioRoleToBuyPercentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PortfolioRoleToBuyPercentage")]
        public PortfolioControlPortfolioRolePurchasePortfolioRoleToBuyPercentage[] PortfolioRoleToBuyPercentage {
            get {
                return this.portfolioRoleToBuyPercentageField;
            }
            set {
                this.portfolioRoleToBuyPercentageField = value;
            }
        }
        
        private int jVCoordinationNumberField;
        
        private bool jVCoordinationNumberFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? JVCoordinationNumber {
            get {
                if ((this.JVCoordinationNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.JVCoordinationNumberForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.JVCoordinationNumberForXmlSerialiserSpecified = false;
                }
                else {
                    this.JVCoordinationNumberForXmlSerialiser = value.Value;
                    this.JVCoordinationNumberForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("JVCoordinationNumber")]
        public int JVCoordinationNumberForXmlSerialiser {
            get {
                return this.jVCoordinationNumberField;
            }
            set {
                this.jVCoordinationNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JVCoordinationNumberForXmlSerialiserSpecified {
            get {
                return this.jVCoordinationNumberFieldSpecified;
            }
            set {
                this.jVCoordinationNumberFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PortfolioControlSpecialistPurchase {
        
        private string portfolioRoleField;
        
        private decimal specialistBuyPercentageField;
        
        private decimal nonSpecialistBuyPercentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PortfolioRole {
            get {
                return this.portfolioRoleField;
            }
            set {
                this.portfolioRoleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal SpecialistBuyPercentage {
            get {
                return this.specialistBuyPercentageField;
            }
            set {
                this.specialistBuyPercentageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal NonSpecialistBuyPercentage {
            get {
                return this.nonSpecialistBuyPercentageField;
            }
            set {
                this.nonSpecialistBuyPercentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PrePointRequiredPenalty {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SequenceBonusWithMultipliedPointsMultipliedPoints {
        
        private PointsControl pointsControlField;
        
        private int multiplierNumberField;
        
        private decimal resetMultiplierToField;
        
        private bool resetMultiplierToFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierNumber {
            get {
                return this.multiplierNumberField;
            }
            set {
                this.multiplierNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? ResetMultiplierTo {
            get {
                if ((this.ResetMultiplierToForXmlSerialiserSpecified == false)) {
                    return null;
                }
                else {
                    return this.ResetMultiplierToForXmlSerialiser;
                }
            }
            set {
                if ((value == null)) {
                    this.ResetMultiplierToForXmlSerialiserSpecified = false;
                }
                else {
                    this.ResetMultiplierToForXmlSerialiser = value.Value;
                    this.ResetMultiplierToForXmlSerialiserSpecified = true;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ResetMultiplierTo")]
        public decimal ResetMultiplierToForXmlSerialiser {
            get {
                return this.resetMultiplierToField;
            }
            set {
                this.resetMultiplierToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResetMultiplierToForXmlSerialiserSpecified {
            get {
                return this.resetMultiplierToFieldSpecified;
            }
            set {
                this.resetMultiplierToFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsCheckFail {
        
        private string noteField;
        
        private bool punchInvalidField;
        
        private SkillsCheckResult skillsCheckResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsCheckResult")]
        public SkillsCheckResult SkillsCheckResult {
            get {
                return this.skillsCheckResultField;
            }
            set {
                this.skillsCheckResultField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsCheckSuccess {
        
        private string noteField;
        
        private SkillsCheckResult skillsCheckResultField;
        
        private SkillsCheckResultTotalSkillLevel[] skillsCheckResultTotalSkillLevelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsCheckResult")]
        public SkillsCheckResult SkillsCheckResult {
            get {
                return this.skillsCheckResultField;
            }
            set {
                this.skillsCheckResultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsCheckResultTotalSkillLevel")]
        public SkillsCheckResultTotalSkillLevel[] SkillsCheckResultTotalSkillLevel {
            get {
                return this.skillsCheckResultTotalSkillLevelField;
            }
            set {
                this.skillsCheckResultTotalSkillLevelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SkillsLevelRequiredSkillsConsume {
        
        private SkillsLevelOutput[] skillsLevelOutputField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SkillsLevelOutput")]
        public SkillsLevelOutput[] SkillsLevelOutput {
            get {
                return this.skillsLevelOutputField;
            }
            set {
                this.skillsLevelOutputField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapGroupManualValuePointsBonus {
        
        private string manualValueNameField;
        
        private string labelField;
        
        private int pointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueName {
            get {
                return this.manualValueNameField;
            }
            set {
                this.manualValueNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SnapGroupNotSnap {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersPowerUpControlPowerUp {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ShotPower", typeof(SpaceInvadersPowerUpControlPowerUpShotPower))]
        [System.Xml.Serialization.XmlElementAttribute("NumberInvaders", typeof(SpaceInvadersPowerUpControlPowerUpNumberInvaders))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpaceInvadersShootControlInvadersShot {
        
        private string difficultyNameField;
        
        private int numberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DifficultyName {
            get {
                return this.difficultyNameField;
            }
            set {
                this.difficultyNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SpellingCheckControlIncorrect {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SportsWorldRankingSettingsMinimumRequirement {
        
        private int minimumRankingPointsField;
        
        private int minimumPlayersWithMinRankingField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinimumRankingPoints {
            get {
                return this.minimumRankingPointsField;
            }
            set {
                this.minimumRankingPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinimumPlayersWithMinRanking {
            get {
                return this.minimumPlayersWithMinRankingField;
            }
            set {
                this.minimumPlayersWithMinRankingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SportsWorldRankingSportWorldNo1 {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SuperPowerControlSuperPowerCodePurchase {

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SuperPowerControlSuperPowerMissionLocation {
        
        private int missionNumberField;
        
        private int missionLocationOrdinalField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionLocationOrdinal {
            get {
                return this.missionLocationOrdinalField;
            }
            set {
                this.missionLocationOrdinalField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TeamSequenceSettingsMatch {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TeamSequenceSettingsTotalMatches {
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private string labelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitFinishControlFasterThanOtherTimeLimit {
        
        private int otherTimeLimitNumberField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OtherTimeLimitNumber {
            get {
                return this.otherTimeLimitNumberField;
            }
            set {
                this.otherTimeLimitNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitFinishControlNotStartOrFinishPenalty {
        
        private TimeLimitFinishControlNotStartOrFinishPenaltyAppliesTo appliesToField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private string labelField;
        
        private object useSlowestField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TimeLimitFinishControlNotStartOrFinishPenaltyAppliesTo AppliesTo {
            get {
                return this.appliesToField;
            }
            set {
                this.appliesToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UseSlowest")]
        public object UseSlowest {
            get {
                return this.useSlowestField;
            }
            set {
                this.useSlowestField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TimeLimitFinishControlRalriTroPenalty {
        
        private double penaltyFactorField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double PenaltyFactor {
            get {
                return this.penaltyFactorField;
            }
            set {
                this.penaltyFactorField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsRecovery {
        
        private TourDeFranceSettingsRecoveryEtape[] etapeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Etape")]
        public TourDeFranceSettingsRecoveryEtape[] Etape {
            get {
                return this.etapeField;
            }
            set {
                this.etapeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsSponsorshipPointPenalty {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettingsFinalValues {
        
        private string descriptionField;
        
        private int resultingDecimalPlacesField;
        
        private int destinationPointsSetNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ResultingDecimalPlaces {
            get {
                return this.resultingDecimalPlacesField;
            }
            set {
                this.resultingDecimalPlacesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DestinationPointsSetNumber {
            get {
                return this.destinationPointsSetNumberField;
            }
            set {
                this.destinationPointsSetNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class WaterLevelSettingsReservoirLevelMonitoredAtZeroPenalty {
        
        private bool allowRevisitField;
        
        private string noteField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowRevisit {
            get {
                return this.allowRevisitField;
            }
            set {
                this.allowRevisitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class FoodLevelSettingsPeriodStillOpenAtEnd {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRaceVirtualOppostionBonus {
        
        private int placeField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private HorseRacingSettingsRaceVirtualOppostionBonusBet betField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Place {
            get {
                return this.placeField;
            }
            set {
                this.placeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Bet")]
        public HorseRacingSettingsRaceVirtualOppostionBonusBet Bet {
            get {
                return this.betField;
            }
            set {
                this.betField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRaceVirtualOppostionHorse {
        
        private decimal formField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Form {
            get {
                return this.formField;
            }
            set {
                this.formField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRaceVirtualOppostionNutritionToGuaranteeWin {
        
        private HorseRacingSettingsRaceVirtualOppostionNutritionToGuaranteeWinNutrition[] nutritionField;
        
        private string noteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Nutrition")]
        public HorseRacingSettingsRaceVirtualOppostionNutritionToGuaranteeWinNutrition[] Nutrition {
            get {
                return this.nutritionField;
            }
            set {
                this.nutritionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapAllCompleteOneLapBonus {
        
        private TimeControl timeControlField;
        
        private PointsControl pointsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LapCourseLapMustDoOneEachBeforeSecondLapsPenalty {
        
        private TimeControl timeControlField;
        
        private PointsControl pointsControlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeControl")]
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PointsControl")]
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class LeagueSettingsLeagueFixture {
        
        private string nameField;
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PhaseControlPhaseChangeSuccess {
        
        private bool phaseStartTimeReplacesFinishTimeField;
        
        private PhaseControlPhaseChangeSuccessTimeLimit[] timeLimitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PhaseStartTimeReplacesFinishTime {
            get {
                return this.phaseStartTimeReplacesFinishTimeField;
            }
            set {
                this.phaseStartTimeReplacesFinishTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeLimit")]
        public PhaseControlPhaseChangeSuccessTimeLimit[] TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TourDeFranceSettingsRecoveryEtape {
        
        private int visitNumberFromField;
        
        private int visitNumberToField;
        
        private decimal percentageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VisitNumberFrom {
            get {
                return this.visitNumberFromField;
            }
            set {
                this.visitNumberFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VisitNumberTo {
            get {
                return this.visitNumberToField;
            }
            set {
                this.visitNumberToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Percentage {
            get {
                return this.percentageField;
            }
            set {
                this.percentageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HorseRacingSettingsRaceVirtualOppostionBonusBet {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyTimeOrPoints")]
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
    }
    
    public partial class PortfolioSettingsAutomaticallySellAfterAllPunches {
        
        private PortfolioRoleMultiplier[] portfolioRoleMultiplierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PortfolioRoleMultiplier")]
        public PortfolioRoleMultiplier[] PortfolioRoleMultiplier {
            get {
                return this.portfolioRoleMultiplierField;
            }
            set {
                this.portfolioRoleMultiplierField = value;
            }
        }
    }
}
