using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PointsEstimateBand {
        
        private double percentFromField;
        
        private double percentToField;
        
        private PointsEstimateAction actionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double PercentFrom {
            get {
                return this.percentFromField;
            }
            set {
                this.percentFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double PercentTo {
            get {
                return this.percentToField;
            }
            set {
                this.percentToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PointsEstimateAction Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PointsSettingsMinScoreForSuccess {
        
        private decimal scoreField;
        
        private int levelNumberField;
        
        private string labelField;
        
        public PointsSettingsMinScoreForSuccess() {
            this.levelNumberField = 0;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int LevelNumber {
            get {
                return this.levelNumberField;
            }
            set {
                this.levelNumberField = value;
            }
        }
        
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PointsSettingsZeroOverdrawnEnd {
        
        private bool applyLaterField;
        
        public PointsSettingsZeroOverdrawnEnd() {
            this.applyLaterField = false;
        }
        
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RalriTroSettings {
        
        private RalriTroSettingsClose closeField;
        
        private RalriTroSettingsMax maxField;
        
        private RalriTroSettingsBonusTimeCap bonusTimeCapField;
        
        private System.DateTime setTimeField;
        
        private bool setTimeFieldSpecified;
        
        private string manualValueFinishTimeAdjustForSetTimeField;
        
        private bool controlsOpenAtStartField;
        
        private System.DateTime resultTimeCapField;
        
        private bool resultTimeCapFieldSpecified;
        
        public RalriTroSettings() {
            this.controlsOpenAtStartField = true;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RalriTroSettingsClose Close {
            get {
                return this.closeField;
            }
            set {
                this.closeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RalriTroSettingsMax Max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RalriTroSettingsBonusTimeCap BonusTimeCap {
            get {
                return this.bonusTimeCapField;
            }
            set {
                this.bonusTimeCapField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> SetTime {
            get {
                if ((this.setTimeFieldSpecified == false)) {
                    return new System.Nullable<System.TimeSpan>();
                }
                System.TimeSpan t = this.setTimeField.TimeOfDay;
                return new System.Nullable<System.TimeSpan>(t);
            }
            set {
                this.setTimeFieldSpecified = value != (null);
                if ((setTimeFieldSpecified == false)) {
                    return;
                }
                System.TimeSpan t = value ?? new TimeSpan();
                bool isNegative = false;
                if (t < System.TimeSpan.Zero) { t = -t; isNegative = true; }
                int days = (int)Math.Floor(t.TotalDays);
                t -= System.TimeSpan.FromDays(days);
                setTimeField = System.DateTime.MinValue + t;
                if (days > 0) {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SetTime")]
        public string SetTimeForXmlSerialiser {
            get {
                if ((this.setTimeFieldSpecified == false)) {
                    return null;
                }
                return this.setTimeField.TimeOfDay.ToString();
            }
            set {
                // for XMLSerializer (de)serialization stuff only
                string sans72h = value;
                if (!String.IsNullOrEmpty(sans72h)
                    && sans72h.Contains("+")) {
                    sans72h = sans72h.Substring(0, sans72h.IndexOf("+"));
                }
                this.setTimeFieldSpecified = !String.IsNullOrEmpty(sans72h);

                if (!String.IsNullOrEmpty(sans72h)) {
                    this.setTimeField = DateTime.MinValue + System.TimeSpan.Parse(sans72h);
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFinishTimeAdjustForSetTime {
            get {
                return this.manualValueFinishTimeAdjustForSetTimeField;
            }
            set {
                this.manualValueFinishTimeAdjustForSetTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ControlsOpenAtStart {
            get {
                return this.controlsOpenAtStartField;
            }
            set {
                this.controlsOpenAtStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> ResultTimeCap {
            get {
                if ((this.resultTimeCapFieldSpecified == false)) {
                    return new System.Nullable<System.TimeSpan>();
                }
                System.TimeSpan t = this.resultTimeCapField.TimeOfDay;
                return new System.Nullable<System.TimeSpan>(t);
            }
            set {
                this.resultTimeCapFieldSpecified = value != (null);
                if ((resultTimeCapFieldSpecified == false)) {
                    return;
                }
                System.TimeSpan t = value ?? new TimeSpan();
                bool isNegative = false;
                if (t < System.TimeSpan.Zero) { t = -t; isNegative = true; }
                int days = (int)Math.Floor(t.TotalDays);
                t -= System.TimeSpan.FromDays(days);
                resultTimeCapField = System.DateTime.MinValue + t;
                if (days > 0) {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ResultTimeCap")]
        public string ResultTimeCapForXmlSerialiser {
            get {
                if ((this.resultTimeCapFieldSpecified == false)) {
                    return null;
                }
                return this.resultTimeCapField.TimeOfDay.ToString();
            }
            set {
                // for XMLSerializer (de)serialization stuff only
                string sans72h = value;
                if (!String.IsNullOrEmpty(sans72h)
                    && sans72h.Contains("+")) {
                    sans72h = sans72h.Substring(0, sans72h.IndexOf("+"));
                }
                this.resultTimeCapFieldSpecified = !String.IsNullOrEmpty(sans72h);

                if (!String.IsNullOrEmpty(sans72h)) {
                    this.resultTimeCapField = DateTime.MinValue + System.TimeSpan.Parse(sans72h);
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RalriTroSettingsClose {
        
        private System.DateTime timeField;
        
        private string manualValueTimeOverrideField;
        
        private bool controlsShutField;
        
        private int penaltyFactorField;
        
        public RalriTroSettingsClose() {
            this.penaltyFactorField = 2;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField.TimeOfDay;
            }
            set {
                System.TimeSpan t = value;
                bool isNegative = false;
                if (t < System.TimeSpan.Zero) { t = -t; isNegative = true; }
                int days = (int)Math.Floor(t.TotalDays);
                t -= System.TimeSpan.FromDays(days);
                timeField = System.DateTime.MinValue + t;
                if (days > 0) {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.TimeOfDay.ToString();
            }
            set {
                // for XMLSerializer (de)serialization stuff only
                string sans72h = value;
                if (!String.IsNullOrEmpty(sans72h)
                    && sans72h.Contains("+")) {
                    sans72h = sans72h.Substring(0, sans72h.IndexOf("+"));
                }
                this.timeField = DateTime.MinValue + System.TimeSpan.Parse(sans72h);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueTimeOverride {
            get {
                return this.manualValueTimeOverrideField;
            }
            set {
                this.manualValueTimeOverrideField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ControlsShut {
            get {
                return this.controlsShutField;
            }
            set {
                this.controlsShutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(2)]
        public int PenaltyFactor {
            get {
                return this.penaltyFactorField;
            }
            set {
                this.penaltyFactorField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RalriTroSettingsMax {
        
        private object itemField;
        
        private System.DateTime timeField;
        
        private string manualValueTimeOverrideField;
        
        private bool controlsShutField;
        
        private bool doNotApplyPenaltyFactorField;
        
        public RalriTroSettingsMax() {
            this.doNotApplyPenaltyFactorField = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KeepAllBonus", typeof(object), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("LoseAllBonus", typeof(RalriTroSettingsMaxLoseAllBonus), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField.TimeOfDay;
            }
            set {
                System.TimeSpan t = value;
                bool isNegative = false;
                if (t < System.TimeSpan.Zero) { t = -t; isNegative = true; }
                int days = (int)Math.Floor(t.TotalDays);
                t -= System.TimeSpan.FromDays(days);
                timeField = System.DateTime.MinValue + t;
                if (days > 0) {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.TimeOfDay.ToString();
            }
            set {
                // for XMLSerializer (de)serialization stuff only
                string sans72h = value;
                if (!String.IsNullOrEmpty(sans72h)
                    && sans72h.Contains("+")) {
                    sans72h = sans72h.Substring(0, sans72h.IndexOf("+"));
                }
                this.timeField = DateTime.MinValue + System.TimeSpan.Parse(sans72h);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueTimeOverride {
            get {
                return this.manualValueTimeOverrideField;
            }
            set {
                this.manualValueTimeOverrideField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ControlsShut {
            get {
                return this.controlsShutField;
            }
            set {
                this.controlsShutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DoNotApplyPenaltyFactor {
            get {
                return this.doNotApplyPenaltyFactorField;
            }
            set {
                this.doNotApplyPenaltyFactorField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RalriTroSettingsMaxLoseAllBonus {
        
        private RalriTroSettingsMaxLoseAllBonusPoints[] pointsField;
        
        private bool timeField;
        
        public RalriTroSettingsMaxLoseAllBonus() {
            this.timeField = true;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Points", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RalriTroSettingsMaxLoseAllBonusPoints[] Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RalriTroSettingsMaxLoseAllBonusPoints {
        
        private int pointsSetNumberField;
        
        public RalriTroSettingsMaxLoseAllBonusPoints() {
            this.pointsSetNumberField = 0;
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
    public class RalriTroSettingsBonusTimeCap {
        
        private System.DateTime capField;
        
        private double finishEarlyTimeBonusMultiplierField;
        
        public RalriTroSettingsBonusTimeCap() {
            this.finishEarlyTimeBonusMultiplierField = 0D;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Cap {
            get {
                return this.capField.TimeOfDay;
            }
            set {
                System.TimeSpan t = value;
                bool isNegative = false;
                if (t < System.TimeSpan.Zero) { t = -t; isNegative = true; }
                int days = (int)Math.Floor(t.TotalDays);
                t -= System.TimeSpan.FromDays(days);
                capField = System.DateTime.MinValue + t;
                if (days > 0) {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Cap")]
        public string CapForXmlSerialiser {
            get {
                return this.capField.TimeOfDay.ToString();
            }
            set {
                // for XMLSerializer (de)serialization stuff only
                string sans72h = value;
                if (!String.IsNullOrEmpty(sans72h)
                    && sans72h.Contains("+")) {
                    sans72h = sans72h.Substring(0, sans72h.IndexOf("+"));
                }
                this.capField = DateTime.MinValue + System.TimeSpan.Parse(sans72h);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0D)]
        public double FinishEarlyTimeBonusMultiplier {
            get {
                return this.finishEarlyTimeBonusMultiplierField;
            }
            set {
                this.finishEarlyTimeBonusMultiplierField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SuperPowerSettings {
        
        private SuperPowerMission[] superPowerMissionField;
        
        private SuperPowerCodePenalty[] superPowerCodePenaltyField;
        
        private int pointsSetNumberField;
        
        private int lateFinishPerMinuteField;
        
        public SuperPowerSettings() {
            this.pointsSetNumberField = 0;
        }

        [System.Xml.Serialization.XmlElementAttribute("SuperPowerMission")]
        public SuperPowerMission[] SuperPowerMission {
            get {
                return this.superPowerMissionField;
            }
            set {
                this.superPowerMissionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SuperPowerCodePenalty")]
        public SuperPowerCodePenalty[] SuperPowerCodePenalty {
            get {
                return this.superPowerCodePenaltyField;
            }
            set {
                this.superPowerCodePenaltyField = value;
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
        public int LateFinishPerMinute {
            get {
                return this.lateFinishPerMinuteField;
            }
            set {
                this.lateFinishPerMinuteField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SuperPowerMission {
        
        private int missionNumberField;
        
        private int bonusField;
        
        private int numberControlsField;
        
        private int timeWindowFirstTwoField;
        
        private bool timeWindowFirstTwoFieldSpecified;
        
        private int timeWindowThreeField;
        
        private bool timeWindowThreeFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MissionNumber {
            get {
                return this.missionNumberField;
            }
            set {
                this.missionNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Bonus {
            get {
                return this.bonusField;
            }
            set {
                this.bonusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberControls {
            get {
                return this.numberControlsField;
            }
            set {
                this.numberControlsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> TimeWindowFirstTwo {
            get {
                if ((this.TimeWindowFirstTwoForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<int>();
                }
                return new System.Nullable<int>(this.TimeWindowFirstTwoForXmlSerialiser);
            }
            set {
                if ((value == null)) {
                    this.TimeWindowFirstTwoForXmlSerialiserSpecified = false;
                }
                else {
                    this.TimeWindowFirstTwoForXmlSerialiser = value ?? 0;
                    this.TimeWindowFirstTwoForXmlSerialiserSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TimeWindowFirstTwo")]
        public int TimeWindowFirstTwoForXmlSerialiser {
            get {
                return this.timeWindowFirstTwoField;
            }
            set {
                this.timeWindowFirstTwoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeWindowFirstTwoForXmlSerialiserSpecified {
            get {
                return this.timeWindowFirstTwoFieldSpecified;
            }
            set {
                this.timeWindowFirstTwoFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<int> TimeWindowThree {
            get {
                if ((this.TimeWindowThreeForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<int>();
                }
                return new System.Nullable<int>(this.TimeWindowThreeForXmlSerialiser);
            }
            set {
                if ((value == null)) {
                    this.TimeWindowThreeForXmlSerialiserSpecified = false;
                }
                else {
                    this.TimeWindowThreeForXmlSerialiser = value ?? 0;
                    this.TimeWindowThreeForXmlSerialiserSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TimeWindowThree")]
        public int TimeWindowThreeForXmlSerialiser {
            get {
                return this.timeWindowThreeField;
            }
            set {
                this.timeWindowThreeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeWindowThreeForXmlSerialiserSpecified {
            get {
                return this.timeWindowThreeFieldSpecified;
            }
            set {
                this.timeWindowThreeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SuperPowerCodePenalty {
        
        private int numberField;
        
        private int penaltyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Penalty {
            get {
                return this.penaltyField;
            }
            set {
                this.penaltyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SequenceSettings {
        
        private SequenceBonusPenaltyRanges sequenceBonusPenaltyRangesField;
        
        private Sequence[] sequenceField;
        
        private int sequenceSetNumberField;
        
        private SequenceType typeField;
        
        private bool autoResetField;
        
        private bool allowSameControlRevisitField;
        
        private string resetNoteField;
        
        private string invalidNoteField;
        
        public SequenceSettings() {
            this.sequenceSetNumberField = 0;
            this.allowSameControlRevisitField = false;
        }
        
        public SequenceBonusPenaltyRanges SequenceBonusPenaltyRanges {
            get {
                return this.sequenceBonusPenaltyRangesField;
            }
            set {
                this.sequenceBonusPenaltyRangesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Sequence")]
        public Sequence[] Sequence {
            get {
                return this.sequenceField;
            }
            set {
                this.sequenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int SequenceSetNumber {
            get {
                return this.sequenceSetNumberField;
            }
            set {
                this.sequenceSetNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SequenceType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AutoReset {
            get {
                return this.autoResetField;
            }
            set {
                this.autoResetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AllowSameControlRevisit {
            get {
                return this.allowSameControlRevisitField;
            }
            set {
                this.allowSameControlRevisitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResetNote {
            get {
                return this.resetNoteField;
            }
            set {
                this.resetNoteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InvalidNote {
            get {
                return this.invalidNoteField;
            }
            set {
                this.invalidNoteField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SequenceBonusPenaltyRanges {
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private string labelField;
        
        private bool isContiguousField;
        
        public SequenceBonusPenaltyRanges() {
            this.isContiguousField = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IsContiguous {
            get {
                return this.isContiguousField;
            }
            set {
                this.isContiguousField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Sequence {
        
        private TimeControl timeControlField;
        
        private PointsControl pointsControlField;
        
        private SequenceBonusWithMultipliedPoints sequenceBonusWithMultipliedPointsField;
        
        private SequenceBands sequenceBandsField;
        
        private CompulsorySequence compulsorySequenceField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private SkillsCheckResultTotalSkillLevel[] skillsCheckResultTotalSkillLevelField;
        
        private PrePointRequired[] prePointRequiredField;
        
        private SequenceOrder[] sequenceOrderField;
        
        private string sequenceNameField;
        
        private bool secondarySequenceField;
        
        private string estimateManualValueNameField;
        
        public Sequence() {
            this.secondarySequenceField = false;
        }
        
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
            }
        }
        
        public PointsControl PointsControl {
            get {
                return this.pointsControlField;
            }
            set {
                this.pointsControlField = value;
            }
        }
        
        public SequenceBonusWithMultipliedPoints SequenceBonusWithMultipliedPoints {
            get {
                return this.sequenceBonusWithMultipliedPointsField;
            }
            set {
                this.sequenceBonusWithMultipliedPointsField = value;
            }
        }
        
        public SequenceBands SequenceBands {
            get {
                return this.sequenceBandsField;
            }
            set {
                this.sequenceBandsField = value;
            }
        }
        
        public CompulsorySequence CompulsorySequence {
            get {
                return this.compulsorySequenceField;
            }
            set {
                this.compulsorySequenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SkillsCheckResultTotalSkillLevel")]
        public SkillsCheckResultTotalSkillLevel[] SkillsCheckResultTotalSkillLevel {
            get {
                return this.skillsCheckResultTotalSkillLevelField;
            }
            set {
                this.skillsCheckResultTotalSkillLevelField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute("SequenceOrder")]
        public SequenceOrder[] SequenceOrder {
            get {
                return this.sequenceOrderField;
            }
            set {
                this.sequenceOrderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SequenceName {
            get {
                return this.sequenceNameField;
            }
            set {
                this.sequenceNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SecondarySequence {
            get {
                return this.secondarySequenceField;
            }
            set {
                this.secondarySequenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EstimateManualValueName {
            get {
                return this.estimateManualValueNameField;
            }
            set {
                this.estimateManualValueNameField = value;
            }
        }
    }
}
