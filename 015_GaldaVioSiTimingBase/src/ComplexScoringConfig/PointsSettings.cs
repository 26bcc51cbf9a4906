namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("PointsSettings", Namespace="", IsNullable=false)]
    public class PointsSettings: IPointsSettings {
        private PointsToPoints pointsToPointsField;
        
        private PointsToTime pointsToTimeField;
        
        private PointsToTimeMultiplierForOtherPointsSet pointsToTimeMultiplierForOtherPointsSetField;
        
        private PointsEstimate pointsEstimateField;
        
        private ManualBonusPenaltyField[] manualBonusPenaltyFieldField;
        
        private PointsSettingsMinScoreForSuccess[] minScoreForSuccessField;
        
        private PointsSettingsZeroOverdrawnEnd zeroOverdrawnEndField;
        
        private int pointsSetNumberField;
        
        private decimal openingBalanceField;
        
        private bool openingBalanceFieldSpecified;
        
        private string openingBalanceLabelField;
        
        private string currencyField;
        
        private string moneyFormatField;
        
        private bool hideChangeColumnField;
        
        private bool hideTotalColumnField;
        
        private bool lowestWinsField;
        
        private bool highlightOverdrawnField;
        
        private bool outputTotalLineField;
        
        private bool zeroIfFailField;
        
        /// <remarks/>
        public PointsSettings() {
            this.pointsSetNumberField = 0;
            this.hideChangeColumnField = false;
            this.hideTotalColumnField = false;
            this.lowestWinsField = false;
            this.highlightOverdrawnField = false;
            this.outputTotalLineField = false;
            this.zeroIfFailField = false;
        }
        
        /// <remarks/>
        public PointsToPoints PointsToPoints {
            get {
                return this.pointsToPointsField;
            }
            set {
                this.pointsToPointsField = value;
            }
        }
        
        /// <remarks/>
        public PointsToTime PointsToTime {
            get {
                return this.pointsToTimeField;
            }
            set {
                this.pointsToTimeField = value;
            }
        }
        
        /// <remarks/>
        public PointsToTimeMultiplierForOtherPointsSet PointsToTimeMultiplierForOtherPointsSet {
            get {
                return this.pointsToTimeMultiplierForOtherPointsSetField;
            }
            set {
                this.pointsToTimeMultiplierForOtherPointsSetField = value;
            }
        }
        
        /// <remarks/>
        public PointsEstimate PointsEstimate {
            get {
                return this.pointsEstimateField;
            }
            set {
                this.pointsEstimateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ManualBonusPenaltyField")]
        public ManualBonusPenaltyField[] ManualBonusPenaltyField {
            get {
                return this.manualBonusPenaltyFieldField;
            }
            set {
                this.manualBonusPenaltyFieldField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MinScoreForSuccess", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PointsSettingsMinScoreForSuccess[] MinScoreForSuccess {
            get {
                return this.minScoreForSuccessField;
            }
            set {
                this.minScoreForSuccessField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PointsSettingsZeroOverdrawnEnd ZeroOverdrawnEnd {
            get {
                return this.zeroOverdrawnEndField;
            }
            set {
                this.zeroOverdrawnEndField = value;
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> OpeningBalance {
            get {
                if ((this.OpeningBalanceForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.OpeningBalanceForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.OpeningBalanceForXmlSerialiserSpecified = false;
                    return;
                }
                this.OpeningBalanceForXmlSerialiser = value.Value;
                this.OpeningBalanceForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="OpeningBalance")]
        public decimal OpeningBalanceForXmlSerialiser {
            get {
                return this.openingBalanceField;
            }
            set {
                this.openingBalanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OpeningBalanceForXmlSerialiserSpecified {
            get {
                return this.openingBalanceFieldSpecified;
            }
            set {
                this.openingBalanceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpeningBalanceLabel {
            get {
                return this.openingBalanceLabelField;
            }
            set {
                this.openingBalanceLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MoneyFormat {
            get {
                return this.moneyFormatField;
            }
            set {
                this.moneyFormatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HideChangeColumn {
            get {
                return this.hideChangeColumnField;
            }
            set {
                this.hideChangeColumnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HideTotalColumn {
            get {
                return this.hideTotalColumnField;
            }
            set {
                this.hideTotalColumnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool LowestWins {
            get {
                return this.lowestWinsField;
            }
            set {
                this.lowestWinsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HighlightOverdrawn {
            get {
                return this.highlightOverdrawnField;
            }
            set {
                this.highlightOverdrawnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OutputTotalLine {
            get {
                return this.outputTotalLineField;
            }
            set {
                this.outputTotalLineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ZeroIfFail {
            get {
                return this.zeroIfFailField;
            }
            set {
                this.zeroIfFailField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("PointsToPoints", Namespace="", IsNullable=false)]
    public class PointsToPoints {
        
        private PointsToPointsMaths pointsToPointsMathsField;
        
        private PointsToPointsEstimate pointsToPointsEstimateField;
        
        private PointsToPointsEstimate2 pointsToPointsEstimate2Field;
        
        private ProRataPointsToPointsDistributeBonus proRataPointsToPointsDistributeBonusField;
        
        private string labelField;
        
        private bool applyLaterField;
        
        /// <remarks/>
        public PointsToPoints() {
            this.applyLaterField = false;
        }
        
        /// <remarks/>
        public PointsToPointsMaths PointsToPointsMaths {
            get {
                return this.pointsToPointsMathsField;
            }
            set {
                this.pointsToPointsMathsField = value;
            }
        }
        
        /// <remarks/>
        public PointsToPointsEstimate PointsToPointsEstimate {
            get {
                return this.pointsToPointsEstimateField;
            }
            set {
                this.pointsToPointsEstimateField = value;
            }
        }
        
        /// <remarks/>
        public PointsToPointsEstimate2 PointsToPointsEstimate2 {
            get {
                return this.pointsToPointsEstimate2Field;
            }
            set {
                this.pointsToPointsEstimate2Field = value;
            }
        }
        
        /// <remarks/>
        public ProRataPointsToPointsDistributeBonus ProRataPointsToPointsDistributeBonus {
            get {
                return this.proRataPointsToPointsDistributeBonusField;
            }
            set {
                this.proRataPointsToPointsDistributeBonusField = value;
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
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ApplyLater {
            get {
                return this.applyLaterField;
            }
            set {
                this.applyLaterField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("PointsToPointsMaths", Namespace="", IsNullable=false)]
    public class PointsToPointsMaths {
        private PointsToPointsMathsMultiplierFromOtherPointsSet multiplierFromOtherPointsSetField;
        private int destinationPointsSetNumberField;
        private decimal multiplierField;
        private int multiplierNumberField;
        private bool multiplierNumberFieldSpecified;
        
        private int resultingDecimalPlacesField;
        
        private decimal minLevelField;
        
        private bool minLevelFieldSpecified;
        
        /// <remarks/>
        public PointsToPointsMaths() {
            this.multiplierField = decimal.Parse("1", global::System.Globalization.CultureInfo.InvariantCulture);
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PointsToPointsMathsMultiplierFromOtherPointsSet MultiplierFromOtherPointsSet {
            get {
                return this.multiplierFromOtherPointsSetField;
            }
            set {
                this.multiplierFromOtherPointsSetField = value;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> MultiplierNumber {
            get {
                if ((this.MultiplierNumberForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.MultiplierNumberForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.MultiplierNumberForXmlSerialiserSpecified = false;
                    return;
                }
                this.MultiplierNumberForXmlSerialiser = value.Value;
                this.MultiplierNumberForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="MultiplierNumber")]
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> MinLevel {
            get {
                if ((this.MinLevelForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.MinLevelForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.MinLevelForXmlSerialiserSpecified = false;
                    return;
                }
                this.MinLevelForXmlSerialiser = value.Value;
                this.MinLevelForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="MinLevel")]
        public decimal MinLevelForXmlSerialiser {
            get {
                return this.minLevelField;
            }
            set {
                this.minLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinLevelForXmlSerialiserSpecified {
            get {
                return this.minLevelFieldSpecified;
            }
            set {
                this.minLevelFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PointsToPointsMathsMultiplierFromOtherPointsSet {
        private int pointsSetNumberField;
        private decimal extraMultiplierField;
        
        /// <remarks/>
        public PointsToPointsMathsMultiplierFromOtherPointsSet() {
            this.extraMultiplierField = decimal.Parse("1", global::System.Globalization.CultureInfo.InvariantCulture);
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
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1")]
        public decimal ExtraMultiplier {
            get {
                return this.extraMultiplierField;
            }
            set {
                this.extraMultiplierField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("PointsToPointsEstimate", Namespace="", IsNullable=false)]
    public class PointsToPointsEstimate {
        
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
    [System.Xml.Serialization.XmlRootAttribute("PointsToPointsEstimate2", Namespace="", IsNullable=false)]
    public class PointsToPointsEstimate2 {
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private string estimateFieldNameField;
        
        private int destinationPointsSetNumberField;
        
        private bool ignoreNegativeResultsField;
        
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
        public string EstimateFieldName {
            get {
                return this.estimateFieldNameField;
            }
            set {
                this.estimateFieldNameField = value;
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IgnoreNegativeResults {
            get {
                return this.ignoreNegativeResultsField;
            }
            set {
                this.ignoreNegativeResultsField = value;
            }
        }
    }
}
