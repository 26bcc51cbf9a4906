namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class KnightSettings {
        
        private KnightSettingsKnightEffectiveness[] knightEffectivenessField;
        
        private KnightSettingsAveragePercentageSavedRanking averagePercentageSavedRankingField;
        
        private string knightWordField;
        
        private int peopleSavedPerBonusMinuteField;
        
        private int maxTrainingPointsField;
        
        private int maxKnightsAtCityPointField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("KnightEffectiveness", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public KnightSettingsKnightEffectiveness[] KnightEffectiveness {
            get {
                return this.knightEffectivenessField;
            }
            set {
                this.knightEffectivenessField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public KnightSettingsAveragePercentageSavedRanking AveragePercentageSavedRanking {
            get {
                return this.averagePercentageSavedRankingField;
            }
            set {
                this.averagePercentageSavedRankingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string KnightWord {
            get {
                return this.knightWordField;
            }
            set {
                this.knightWordField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PeopleSavedPerBonusMinute {
            get {
                return this.peopleSavedPerBonusMinuteField;
            }
            set {
                this.peopleSavedPerBonusMinuteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxTrainingPoints {
            get {
                return this.maxTrainingPointsField;
            }
            set {
                this.maxTrainingPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxKnightsAtCityPoint {
            get {
                return this.maxKnightsAtCityPointField;
            }
            set {
                this.maxKnightsAtCityPointField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class KnightSettingsKnightEffectiveness {
        
        private int numberProvisionsField;
        
        private int effectivenessPercentField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberProvisions {
            get {
                return this.numberProvisionsField;
            }
            set {
                this.numberProvisionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EffectivenessPercent {
            get {
                return this.effectivenessPercentField;
            }
            set {
                this.effectivenessPercentField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class KnightSettingsAveragePercentageSavedRanking {
        
        private RankingBonus[] rankingBonusField;
        
        private string descriptionField;
        
        private int rankingNoField;
        
        private string estimateManualValueNameField;
        
        private int pointsSetNumberForFormatField;
        
        private bool applyIfLostAllBonusField;
        
        /// <remarks/>
        public KnightSettingsAveragePercentageSavedRanking() {
            this.rankingNoField = 0;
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
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int RankingNo {
            get {
                return this.rankingNoField;
            }
            set {
                this.rankingNoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EstimateManualValueName {
            get {
                return this.estimateManualValueNameField;
            }
            set {
                this.estimateManualValueNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumberForFormat {
            get {
                return this.pointsSetNumberForFormatField;
            }
            set {
                this.pointsSetNumberForFormatField = value;
            }
        }
        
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
    }
}
