namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class AirTravelSettings {
        
        private AirTravelJourney[] airTravelJourneyField;
        
        private int upgradePercentageField;
        
        private System.DateTime journeyNotCompletePenaltyField;
        
        private bool journeyNotCompletePenaltyFieldSpecified;
        
        private System.DateTime upgradeDipRequiredWithinField;
        
        private decimal unusedAirMilesPerBonusMinuteField;
        
        private bool unusedAirMilesPerBonusMinuteFieldSpecified;
        
        private int pointsSetNumberField;
        
        public AirTravelSettings() {
            this.pointsSetNumberField = 0;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AirTravelJourney")]
        public AirTravelJourney[] AirTravelJourney {
            get {
                return this.airTravelJourneyField;
            }
            set {
                this.airTravelJourneyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int UpgradePercentage {
            get {
                return this.upgradePercentageField;
            }
            set {
                this.upgradePercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> JourneyNotCompletePenalty {
            get {
                if ((this.journeyNotCompletePenaltyFieldSpecified == false)) {
                    return default(System.Nullable<System.TimeSpan>);
                }
                System.TimeSpan retVal = this.journeyNotCompletePenaltyField.TimeOfDay;
                return new System.Nullable<System.TimeSpan> (retVal);
            }
            set {
                this.journeyNotCompletePenaltyFieldSpecified = value.HasValue;
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan timeSpan = value.Value;
                bool neg = false;
                if ((timeSpan < System.TimeSpan.Zero)) {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = ((int)(System.Math.Floor(timeSpan.TotalDays)));
                timeSpan -= System.TimeSpan.FromDays(days);
                this.journeyNotCompletePenaltyField = (System.DateTime.MinValue + timeSpan);
                if ((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("JourneyNotCompletePenalty")]
        public string JourneyNotCompletePenaltyForXmlSerialiser {
            get {
                if ((this.journeyNotCompletePenaltyFieldSpecified == false)) {
                    return null;
                }
                return this.journeyNotCompletePenaltyField.TimeOfDay.ToString();
            }
            set {
                string time = value;
                if ((((time != null) 
                            && (time != ""))
                            && time.Contains("+"))) {
                    time = time.Substring(0, (time.IndexOf("+")));
                }
                this.journeyNotCompletePenaltyFieldSpecified = ((time != "") && (time != null));
                if (((time != "") 
                            && (time != null))) {
                    this.journeyNotCompletePenaltyField = (System.DateTime.MinValue + System.TimeSpan.Parse(time));
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan UpgradeDipRequiredWithin {
            get {
                return this.upgradeDipRequiredWithinField.TimeOfDay;
            }
            set {
                System.TimeSpan timeSpan = value;
                bool neg = false;
                if ((timeSpan < System.TimeSpan.Zero)) {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = ((int)(System.Math.Floor(timeSpan.TotalDays)));
                timeSpan -= System.TimeSpan.FromDays(days);
                this.upgradeDipRequiredWithinField = (System.DateTime.MinValue + timeSpan);
                if ((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("UpgradeDipRequiredWithin")]
        public string UpgradeDipRequiredWithinForXmlSerialiser {
            get {
                return this.upgradeDipRequiredWithinField.TimeOfDay.ToString();
            }
            set {
                string time = value;
                if ((((time != null) 
                            && (time != ""))
                            && time.Contains("+"))) {
                    time = time.Substring(0, (time.IndexOf("+")));
                }
                this.upgradeDipRequiredWithinField = (System.DateTime.MinValue + System.TimeSpan.Parse(time));
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<decimal> UnusedAirMilesPerBonusMinute {
            get {
                if ((this.UnusedAirMilesPerBonusMinuteForXmlSerialiserSpecified == false)) {
                    return default(System.Nullable<decimal>);
                }
                return new System.Nullable<decimal> (this.UnusedAirMilesPerBonusMinuteForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.UnusedAirMilesPerBonusMinuteForXmlSerialiserSpecified = false;
                    return;
                }
                this.UnusedAirMilesPerBonusMinuteForXmlSerialiser = value.Value;
                this.UnusedAirMilesPerBonusMinuteForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("UnusedAirMilesPerBonusMinute")]
        public decimal UnusedAirMilesPerBonusMinuteForXmlSerialiser {
            get {
                return this.unusedAirMilesPerBonusMinuteField;
            }
            set {
                this.unusedAirMilesPerBonusMinuteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnusedAirMilesPerBonusMinuteForXmlSerialiserSpecified {
            get {
                return this.unusedAirMilesPerBonusMinuteFieldSpecified;
            }
            set {
                this.unusedAirMilesPerBonusMinuteFieldSpecified = value;
            }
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class AirTravelJourney {
        
        private string journeyNameField;
        
        private int airMilesRequiredField;
        
        private System.DateTime journeyBonusField;
        
        private System.DateTime destinationBonusField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string JourneyName {
            get {
                return this.journeyNameField;
            }
            set {
                this.journeyNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AirMilesRequired {
            get {
                return this.airMilesRequiredField;
            }
            set {
                this.airMilesRequiredField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan JourneyBonus {
            get {
                return this.journeyBonusField.TimeOfDay;
            }
            set {
                System.TimeSpan timeSpan = value;
                bool neg = false;
                if ((timeSpan < System.TimeSpan.Zero)) {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = ((int)(System.Math.Floor(timeSpan.TotalDays)));
                timeSpan -= System.TimeSpan.FromDays(days);
                this.journeyBonusField = (System.DateTime.MinValue + timeSpan);
                if ((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("JourneyBonus")]
        public string JourneyBonusForXmlSerialiser {
            get {
                return this.journeyBonusField.TimeOfDay.ToString();
            }
            set {
                string time = value;
                if ((((time != null) 
                            && (time != ""))
                            && time.Contains("+"))) {
                    time = time.Substring(0, (time.IndexOf("+")));
                }
                this.journeyBonusField = (System.DateTime.MinValue + System.TimeSpan.Parse(time));
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan DestinationBonus {
            get {
                return this.destinationBonusField.TimeOfDay;
            }
            set {
                System.TimeSpan timeSpan = value;
                bool neg = false;
                if ((timeSpan < System.TimeSpan.Zero)) {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = ((int)(System.Math.Floor(timeSpan.TotalDays)));
                timeSpan -= System.TimeSpan.FromDays(days);
                this.destinationBonusField = (System.DateTime.MinValue + timeSpan);
                if ((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("DestinationBonus")]
        public string DestinationBonusForXmlSerialiser {
            get {
                return this.destinationBonusField.TimeOfDay.ToString();
            }
            set {
                string time = value;
                if ((((time != null) 
                            && (time != ""))
                            && time.Contains("+"))) {
                    time = time.Substring(0, (time.IndexOf("+")));
                }
                this.destinationBonusField = (System.DateTime.MinValue + System.TimeSpan.Parse(time));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PrePointLimit {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private PrePointLimitPerCardTotalLimit[] perCardTotalLimitField;
        
        private int cardLimitField;
        
        private bool cardLimitFieldSpecified;
        
        private int teamLimitField;
        
        private bool teamLimitFieldSpecified;
        
        private bool punchInvalidField;
        
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PerCardTotalLimit", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PrePointLimitPerCardTotalLimit[] PerCardTotalLimit {
            get {
                return this.perCardTotalLimitField;
            }
            set {
                this.perCardTotalLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> CardLimit {
            get {
                if ((this.CardLimitForXmlSerialiserSpecified == false)) {
                    return default(System.Nullable<int>);
                }
                return new System.Nullable<int> (this.CardLimitForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.CardLimitForXmlSerialiserSpecified = false;
                    return;
                }
                this.CardLimitForXmlSerialiser = value.Value;
                this.CardLimitForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("CardLimit")]
        public int CardLimitForXmlSerialiser {
            get {
                return this.cardLimitField;
            }
            set {
                this.cardLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CardLimitForXmlSerialiserSpecified {
            get {
                return this.cardLimitFieldSpecified;
            }
            set {
                this.cardLimitFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> TeamLimit {
            get {
                if ((this.TeamLimitForXmlSerialiserSpecified == false)) {
                    return default(System.Nullable<int>);
                }
                return new System.Nullable<int> (this.TeamLimitForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.TeamLimitForXmlSerialiserSpecified = false;
                    return;
                }
                this.TeamLimitForXmlSerialiser = value.Value;
                this.TeamLimitForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TeamLimit")]
        public int TeamLimitForXmlSerialiser {
            get {
                return this.teamLimitField;
            }
            set {
                this.teamLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TeamLimitForXmlSerialiserSpecified {
            get {
                return this.teamLimitFieldSpecified;
            }
            set {
                this.teamLimitFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PrePointLimitPerCardTotalLimit {
        
        private string prePointNameField;
        
        private int limitField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PrePointName {
            get {
                return this.prePointNameField;
            }
            set {
                this.prePointNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Limit {
            get {
                return this.limitField;
            }
            set {
                this.limitField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PrePointPreSetValues {
        
        private PrePointControl[] prePointControlField;
        
        private string[] manualValueFieldNameField;
        
        private PrePointPreSetValuesAutomaticPrePointProhibited[] automaticPrePointProhibitedField;
        
        [System.Xml.Serialization.XmlElementAttribute("PrePointControl")]
        public PrePointControl[] PrePointControl {
            get {
                return this.prePointControlField;
            }
            set {
                this.prePointControlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ManualValueFieldName", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] ManualValueFieldName {
            get {
                return this.manualValueFieldNameField;
            }
            set {
                this.manualValueFieldNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AutomaticPrePointProhibited", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PrePointPreSetValuesAutomaticPrePointProhibited[] AutomaticPrePointProhibited {
            get {
                return this.automaticPrePointProhibitedField;
            }
            set {
                this.automaticPrePointProhibitedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PrePointPreSetValuesAutomaticPrePointProhibited {
        
        private string manualValueFieldNameField;
        
        private string delimiterField;
        
        private string labelForProhibitedField;
        
        private bool punchInvalidField;
        
        public PrePointPreSetValuesAutomaticPrePointProhibited() {
            this.punchInvalidField = true;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldName {
            get {
                return this.manualValueFieldNameField;
            }
            set {
                this.manualValueFieldNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Delimiter {
            get {
                return this.delimiterField;
            }
            set {
                this.delimiterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LabelForProhibited {
            get {
                return this.labelForProhibitedField;
            }
            set {
                this.labelForProhibitedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PrePointProhibited {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private PrePointRegister prePointRegisterField;
        
        private PrePointSet[] prePointSetField;
        
        private string labelForProhibitedField;
        
        private bool punchInvalidField;
        
        private bool ignoreExpiryTimeField;
        
        public PrePointProhibited() {
            this.punchInvalidField = true;
            this.ignoreExpiryTimeField = false;
        }
        
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        public PrePointRegister PrePointRegister {
            get {
                return this.prePointRegisterField;
            }
            set {
                this.prePointRegisterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PrePointSet")]
        public PrePointSet[] PrePointSet {
            get {
                return this.prePointSetField;
            }
            set {
                this.prePointSetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LabelForProhibited {
            get {
                return this.labelForProhibitedField;
            }
            set {
                this.labelForProhibitedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool PunchInvalid {
            get {
                return this.punchInvalidField;
            }
            set {
                this.punchInvalidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IgnoreExpiryTime {
            get {
                return this.ignoreExpiryTimeField;
            }
            set {
                this.ignoreExpiryTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PrePointRegister {
        
        private PrePointControl prePointControlField;
        
        private PrePointRegisterPrePointTimeLimit[] prePointTimeLimitField;
        
        private bool registerInvalidVisitsField;
        
        public PrePointRegister() {
            this.registerInvalidVisitsField = false;
        }
        
        public PrePointControl PrePointControl {
            get {
                return this.prePointControlField;
            }
            set {
                this.prePointControlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PrePointTimeLimit", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PrePointRegisterPrePointTimeLimit[] PrePointTimeLimit {
            get {
                return this.prePointTimeLimitField;
            }
            set {
                this.prePointTimeLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool RegisterInvalidVisits {
            get {
                return this.registerInvalidVisitsField;
            }
            set {
                this.registerInvalidVisitsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PrePointRegisterPrePointTimeLimit {
        
        private OpenBand openBandField;
        
        private System.DateTime timeLimitField;
        
        public OpenBand OpenBand {
            get {
                return this.openBandField;
            }
            set {
                this.openBandField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan TimeLimit {
            get {
                return this.timeLimitField.TimeOfDay;
            }
            set {
                System.TimeSpan timeSpan = value;
                bool neg = false;
                if ((timeSpan < System.TimeSpan.Zero)) {
                    timeSpan = -timeSpan;
                    neg = true;
                }
                int days = ((int)(System.Math.Floor(timeSpan.TotalDays)));
                timeSpan -= System.TimeSpan.FromDays(days);
                this.timeLimitField = (System.DateTime.MinValue + timeSpan);
                if ((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (neg) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TimeLimit")]
        public string TimeLimitForXmlSerialiser {
            get {
                return this.timeLimitField.TimeOfDay.ToString();
            }
            set {
                string time = value;
                if ((((time != null) 
                            && (time != ""))
                            && time.Contains("+"))) {
                    time = time.Substring(0, (time.IndexOf("+")));
                }
                this.timeLimitField = (System.DateTime.MinValue + System.TimeSpan.Parse(time));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PrePointFinishTime {
        
        private PrePointRequired[] prePointRequiredField;
        
        private string descriptionField;
        
        [System.Xml.Serialization.XmlElementAttribute("PrePointRequired")]
        public PrePointRequired[] PrePointRequired {
            get {
                return this.prePointRequiredField;
            }
            set {
                this.prePointRequiredField = value;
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
    public class CommodityCollectionSettings {
        
        private int pointsSetNumberField;
        
        private bool onlyOneOfEachCommodityPerCardField;
        
        private CommodityCollectionRevisitType revisitsPerEntryField;
        
        private int maxCommoditiesPerEntryField;
        
        private bool maxCommoditiesPerEntryFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PointsSetNumber {
            get {
                return this.pointsSetNumberField;
            }
            set {
                this.pointsSetNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OnlyOneOfEachCommodityPerCard {
            get {
                return this.onlyOneOfEachCommodityPerCardField;
            }
            set {
                this.onlyOneOfEachCommodityPerCardField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CommodityCollectionRevisitType RevisitsPerEntry {
            get {
                return this.revisitsPerEntryField;
            }
            set {
                this.revisitsPerEntryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> MaxCommoditiesPerEntry {
            get {
                if ((this.MaxCommoditiesPerEntryForXmlSerialiserSpecified == false)) {
                    return default(System.Nullable<int>);
                }
                return new System.Nullable<int> (this.MaxCommoditiesPerEntryForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.MaxCommoditiesPerEntryForXmlSerialiserSpecified = false;
                    return;
                }
                this.MaxCommoditiesPerEntryForXmlSerialiser = value.Value;
                this.MaxCommoditiesPerEntryForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MaxCommoditiesPerEntry")]
        public int MaxCommoditiesPerEntryForXmlSerialiser {
            get {
                return this.maxCommoditiesPerEntryField;
            }
            set {
                this.maxCommoditiesPerEntryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxCommoditiesPerEntryForXmlSerialiserSpecified {
            get {
                return this.maxCommoditiesPerEntryFieldSpecified;
            }
            set {
                this.maxCommoditiesPerEntryFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class DealSettings {
        
        private object itemField;
        
        private DealBand[] dealBandField;
        
        private string dealWordField;
        
        private decimal minValueField;
        
        private bool allowRevisitDealControlsField;
        
        private int pointsSetNumberField;
        
        private bool samePairDealField;
        
        private int maxNumDealsExportField;
        
        public DealSettings() {
            this.minValueField = decimal.Parse("0");
            this.allowRevisitDealControlsField = false;
            this.pointsSetNumberField = 0;
            this.maxNumDealsExportField = 0;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DifferentGroup", typeof(DealSettingsDifferentGroup), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("SameGroup", typeof(DealSettingsSameGroup), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DealBand")]
        public DealBand[] DealBand {
            get {
                return this.dealBandField;
            }
            set {
                this.dealBandField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DealWord {
            get {
                return this.dealWordField;
            }
            set {
                this.dealWordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "0")]
        public decimal MinValue {
            get {
                return this.minValueField;
            }
            set {
                this.minValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AllowRevisitDealControls {
            get {
                return this.allowRevisitDealControlsField;
            }
            set {
                this.allowRevisitDealControlsField = value;
            }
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
        public bool SamePairDeal {
            get {
                return this.samePairDealField;
            }
            set {
                this.samePairDealField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MaxNumDealsExport {
            get {
                return this.maxNumDealsExportField;
            }
            set {
                this.maxNumDealsExportField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DealSettingsDifferentGroup {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DealSettingsSameGroup {
        
        private int numberForDealField;
        
        private bool prohibitSameGroupDealTwiceInARowField;
        
        private bool oneDealAtATimeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberForDeal {
            get {
                return this.numberForDealField;
            }
            set {
                this.numberForDealField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ProhibitSameGroupDealTwiceInARow {
            get {
                return this.prohibitSameGroupDealTwiceInARowField;
            }
            set {
                this.prohibitSameGroupDealTwiceInARowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OneDealAtATime {
            get {
                return this.oneDealAtATimeField;
            }
            set {
                this.oneDealAtATimeField = value;
            }
        }
    }
}
