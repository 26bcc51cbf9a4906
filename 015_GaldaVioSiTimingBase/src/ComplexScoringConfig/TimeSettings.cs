namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("TimeSettings", Namespace="", IsNullable=false)]
    public class TimeSettings {
        private ResultTimeBonusPenalty[] resultTimeBonusPenaltyField;
        private ManualBonusPenaltyField[] manualBonusPenaltyFieldField;
        private TimeSettingsFailTime failTimeField;
        private TimeSettingsBonusTimeRanking bonusTimeRankingField;
        private BonusPenaltyMode bonusPenaltyModeField;
        private TimeSummaryMode timeSummaryModeField;
        private bool possibleManualBonusPenaltyField;
        
        /// <remarks/>
        public TimeSettings() {
            this.bonusPenaltyModeField = GaldaVio.SiTimingBase.ComplexScoringConfig.BonusPenaltyMode.Both;
            this.timeSummaryModeField = ((GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode)((((GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.FinishTime | GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.BonusTime) 
                        | GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.PenaltyTime) 
                        | GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.ResultTime)));
            this.possibleManualBonusPenaltyField = true;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ResultTimeBonusPenalty")]
        public ResultTimeBonusPenalty[] ResultTimeBonusPenalty {
            get {
                return this.resultTimeBonusPenaltyField;
            }
            set {
                this.resultTimeBonusPenaltyField = value;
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
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TimeSettingsFailTime FailTime {
            get {
                return this.failTimeField;
            }
            set {
                this.failTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TimeSettingsBonusTimeRanking BonusTimeRanking {
            get {
                return this.bonusTimeRankingField;
            }
            set {
                this.bonusTimeRankingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(GaldaVio.SiTimingBase.ComplexScoringConfig.BonusPenaltyMode.Both)]
        public BonusPenaltyMode BonusPenaltyMode {
            get {
                return this.bonusPenaltyModeField;
            }
            set {
                this.bonusPenaltyModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(((GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode)((((GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.FinishTime | GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.BonusTime) 
                        | GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.PenaltyTime) 
                        | GaldaVio.SiTimingBase.ComplexScoringConfig.TimeSummaryMode.ResultTime))))]
        public TimeSummaryMode TimeSummaryMode {
            get {
                return this.timeSummaryModeField;
            }
            set {
                this.timeSummaryModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool PossibleManualBonusPenalty {
            get {
                return this.possibleManualBonusPenaltyField;
            }
            set {
                this.possibleManualBonusPenaltyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("ResultTimeBonusPenalty", Namespace="", IsNullable=false)]
    public class ResultTimeBonusPenalty {
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private System.DateTime timeFromField;
        
        private System.DateTime timeToField;
        
        private bool timeToFieldSpecified;
        
        private string descriptionField;
        
        /// <remarks/>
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
        public System.TimeSpan TimeFrom {
            get {
                return this.timeFromField.TimeOfDay;
            }
            set {
                System.TimeSpan value1 = value;
                bool isNegative; isNegative = false;
                if (value1 < System.TimeSpan.Zero) { value1 = -value1; isNegative = true; }
	            int overflowDays = (int)System.Math.Floor(value1.TotalDays); // work out how many days we need to add to get actual day timestamp
	            value1 -= System.TimeSpan.FromDays(overflowDays); // remove the overflow days
                this.timeFromField = System.DateTime.MinValue + value1;
                if(overflowDays > 0) { throw new System.NotSupportedException("Times > 24hrs not allowed here."); }
                if(isNegative) { throw new System.NotSupportedException("Negative times not allowed here."); }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="TimeFrom")]
        public string TimeFromForXmlSerialiser {
            get {
                return this.timeFromField.TimeOfDay.ToString();
            }
            set {
                string value1 = value;
                if(!string.IsNullOrEmpty(value1) && value1.Contains("+")) {
                    // we have an "overflow", cut back to basic timespan!
                    value1 = value1.Substring(0, value1.IndexOf("+") - 1); // don't forget to chop off the space!
                }
                this.timeFromField = System.DateTime.MinValue + System.TimeSpan.Parse(value1);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> TimeTo {
            get {
                if ((this.timeToFieldSpecified == false)) {
                    return null;
                }
                return this.timeToField.TimeOfDay;
            }
            set {
                this.timeToFieldSpecified = value.HasValue;
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan value1 = value.Value;
                bool isNegative; isNegative = false;
                if (value1 < System.TimeSpan.Zero) { value1 = -value1; isNegative = true; }
	            int overflowDays = (int)System.Math.Floor(value1.TotalDays); // work out how many days we need to add to get actual day timestamp
	            value1 -= System.TimeSpan.FromDays(overflowDays); // remove the overflow days
                this.timeToField = System.DateTime.MinValue + value1;
                if(overflowDays > 0) { throw new System.NotSupportedException("Times > 24hrs not allowed here."); }
                if(isNegative) { throw new System.NotSupportedException("Negative times not allowed here."); }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="TimeTo")]
        public string TimeToForXmlSerialiser {
            get {
                if ((this.timeToFieldSpecified == false)) {
                    return null;
                }
                return this.timeToField.TimeOfDay.ToString();
            }
            set {
                string value1 = value;
                if(!string.IsNullOrEmpty(value1) && value1.Contains("+")) {
                    // we have an "overflow", cut back to basic timespan!
                    value1 = value1.Substring(0, value1.IndexOf("+") - 1); // don't forget to chop off the space!
                }
                this.timeToFieldSpecified = !string.IsNullOrEmpty(value1);
                if(!string.IsNullOrEmpty(value1)) {
                    this.timeToField = System.DateTime.MinValue + System.TimeSpan.Parse(value1);
                }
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("ManualBonusPenaltyField", Namespace="", IsNullable=false)]
    public class ManualBonusPenaltyField {
        private bool isPenaltyField;
        
        private string customOutputGroupField;
        
        private string valueField;
        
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
        public string CustomOutputGroup {
            get {
                return this.customOutputGroupField;
            }
            set {
                this.customOutputGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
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
    public class TimeSettingsFailTime {
        private System.DateTime timeField;
        
        private bool keepFinishTimeIfGreaterField;
        
        private bool loseAllBonusField;
        
        private string labelField;
        
        /// <remarks/>
        public TimeSettingsFailTime() {
            this.keepFinishTimeIfGreaterField = false;
            this.loseAllBonusField = true;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField.TimeOfDay;
            }
            set {
                System.TimeSpan value1 = value;
                bool isNegative; isNegative = false;
                if (value1 < System.TimeSpan.Zero) { value1 = -value1; isNegative = true; }
	            int overflowDays = (int)System.Math.Floor(value1.TotalDays); // work out how many days we need to add to get actual day timestamp
	            value1 -= System.TimeSpan.FromDays(overflowDays); // remove the overflow days
                this.timeField = System.DateTime.MinValue + value1;
                if(overflowDays > 0) { throw new System.NotSupportedException("Times > 24hrs not allowed here."); }
                if(isNegative) { throw new System.NotSupportedException("Negative times not allowed here."); }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.TimeOfDay.ToString();
            }
            set {
                string value1 = value;
                if(!string.IsNullOrEmpty(value1) && value1.Contains("+")) {
                    // we have an "overflow", cut back to basic timespan!
                    value1 = value1.Substring(0, value1.IndexOf("+") - 1); // don't forget to chop off the space!
                }
                this.timeField = System.DateTime.MinValue + System.TimeSpan.Parse(value1);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool KeepFinishTimeIfGreater {
            get {
                return this.keepFinishTimeIfGreaterField;
            }
            set {
                this.keepFinishTimeIfGreaterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool LoseAllBonus {
            get {
                return this.loseAllBonusField;
            }
            set {
                this.loseAllBonusField = value;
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
    public class TimeSettingsBonusTimeRanking {
        private RankingTime rankingTimeField;
        
        private string descriptionField;
        
        /// <remarks/>
        public TimeSettingsBonusTimeRanking() {
            this.descriptionField = "Bonus";
        }
        
        /// <remarks/>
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
        [System.ComponentModel.DefaultValueAttribute("Bonus")]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("RankingTime", Namespace="", IsNullable=false)]
    public class RankingTime {
        private RankingBonus[] rankingBonusField;
        private int rankingNoField;
        private bool fastestFirstField;
        private bool applyIfLostAllBonusField;
        
        /// <remarks/>
        public RankingTime() {
            this.rankingNoField = 0;
            this.fastestFirstField = true;
            this.applyIfLostAllBonusField = false;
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
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool FastestFirst {
            get {
                return this.fastestFirstField;
            }
            set {
                this.fastestFirstField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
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
