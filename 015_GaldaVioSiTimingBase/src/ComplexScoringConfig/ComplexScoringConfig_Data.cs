namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ProjectDevelopmentSettings {
        
        private PointsBandControls pointsBandControlsField;
        
        private ProjectDevelopmentProject[] projectDevelopmentProjectField;
        
        private string projectNameField;
        
        private string valueNameField;
        
        private string scoreNameField;
        
        private int pointsSetNumberForProjectValuesField;
        
        public ProjectDevelopmentSettings() {
            this.pointsSetNumberForProjectValuesField = 0;
        }
        
        public PointsBandControls PointsBandControls {
            get {
                return this.pointsBandControlsField;
            }
            set {
                this.pointsBandControlsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ProjectDevelopmentProject")]
        public ProjectDevelopmentProject[] ProjectDevelopmentProject {
            get {
                return this.projectDevelopmentProjectField;
            }
            set {
                this.projectDevelopmentProjectField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProjectName {
            get {
                return this.projectNameField;
            }
            set {
                this.projectNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ValueName {
            get {
                return this.valueNameField;
            }
            set {
                this.valueNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ScoreName {
            get {
                return this.scoreNameField;
            }
            set {
                this.scoreNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int PointsSetNumberForProjectValues {
            get {
                return this.pointsSetNumberForProjectValuesField;
            }
            set {
                this.pointsSetNumberForProjectValuesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ProjectDevelopmentProject {
        
        private ProjectDevelopmentProjectBonus[] projectDevelopmentProjectBonusField;
        
        private string projectNameField;
        
        private int compulsoryControlsNumberField;
        
        private int valueRequiredField;
        
        [System.Xml.Serialization.XmlElementAttribute("ProjectDevelopmentProjectBonus")]
        public ProjectDevelopmentProjectBonus[] ProjectDevelopmentProjectBonus {
            get {
                return this.projectDevelopmentProjectBonusField;
            }
            set {
                this.projectDevelopmentProjectBonusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProjectName {
            get {
                return this.projectNameField;
            }
            set {
                this.projectNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CompulsoryControlsNumber {
            get {
                return this.compulsoryControlsNumberField;
            }
            set {
                this.compulsoryControlsNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ValueRequired {
            get {
                return this.valueRequiredField;
            }
            set {
                this.valueRequiredField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ProjectDevelopmentProjectBonus {
        
        private TimeControl timeControlField;
        
        private decimal pointsField;
        
        public TimeControl TimeControl {
            get {
                return this.timeControlField;
            }
            set {
                this.timeControlField = value;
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class OilPumpingSettings {
        
        private PointsBandControls pointsBandControlsField;
        
        private decimal interestRateField;
        
        private decimal overdraftRateField;
        
        private int litresPerStrokeField;
        
        private int litresExtraForCompoundField;
        
        private System.DateTime minTimeBetweenStrokesField;
        
        private int initialChangeInOilProductionPercentageField;
        
        private int pointsSetNumberField;
        
        public OilPumpingSettings() {
            this.initialChangeInOilProductionPercentageField = 0;
            this.pointsSetNumberField = 0;
        }
        
        public PointsBandControls PointsBandControls {
            get {
                return this.pointsBandControlsField;
            }
            set {
                this.pointsBandControlsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal InterestRate {
            get {
                return this.interestRateField;
            }
            set {
                this.interestRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal OverdraftRate {
            get {
                return this.overdraftRateField;
            }
            set {
                this.overdraftRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LitresPerStroke {
            get {
                return this.litresPerStrokeField;
            }
            set {
                this.litresPerStrokeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LitresExtraForCompound {
            get {
                return this.litresExtraForCompoundField;
            }
            set {
                this.litresExtraForCompoundField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan MinTimeBetweenStrokes {
            get {
                return this.minTimeBetweenStrokesField.TimeOfDay;
            }
            set {
                System.TimeSpan timeOnly = value;
                bool negativeTime = false;
                if((timeOnly < System.TimeSpan.Zero)) {
                    timeOnly = -timeOnly;
                    negativeTime = true;
                }
                int days = ((int)(System.Math.Floor(timeOnly.TotalDays)));
                timeOnly = (timeOnly - System.TimeSpan.FromDays(days));
                this.minTimeBetweenStrokesField = (System.DateTime.MinValue + timeOnly);
                if((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if(negativeTime) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MinTimeBetweenStrokes")]
        public string MinTimeBetweenStrokesForXmlSerialiser {
            get {
                return this.minTimeBetweenStrokesField.TimeOfDay.ToString();
            }
            set {
                string xmlTemp = value;
                if(((xmlTemp != null) 
                            && (0 <= xmlTemp.IndexOf("+")))) {
                    xmlTemp = xmlTemp.Substring(0, (xmlTemp.IndexOf("+")));
                }
                this.minTimeBetweenStrokesField = (System.DateTime.MinValue + System.TimeSpan.Parse(xmlTemp));
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int InitialChangeInOilProductionPercentage {
            get {
                return this.initialChangeInOilProductionPercentageField;
            }
            set {
                this.initialChangeInOilProductionPercentageField = value;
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
    public class ControlSetSettings {
        
        private ControlSet[] controlSetField;
        
        private string descriptionField;
        
        private System.DateTime timeForIncompleteField;
        
        private bool timeForIncompleteFieldSpecified;
        
        private string noteForIncompleteField;
        
        private bool instantFailForInvalidPunchField;
        
        private bool requireControlSetFinishControlField;
        
        private string noteForNoControlSetFinishField;
        
        private string noteForAlreadyFinishedField;

        public ControlSetSettings()
        {
            instantFailForInvalidPunchField = false;
        }

        [System.Xml.Serialization.XmlElementAttribute("ControlSet")]
        public ControlSet[] ControlSet {
            get {
                return this.controlSetField;
            }
            set {
                this.controlSetField = value;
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> TimeForIncomplete {
            get {
                if((this.timeForIncompleteFieldSpecified == false)) {
                    return null;
                }
                return this.timeForIncompleteField.TimeOfDay;
            }
            set {
                this.timeForIncompleteFieldSpecified = (value.HasValue == true);
                if((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan timeOnly = value.Value;
                bool negativeTime = false;
                if((timeOnly < System.TimeSpan.Zero)) {
                    timeOnly = -timeOnly;
                    negativeTime = true;
                }
                int days = ((int)(System.Math.Floor(timeOnly.TotalDays)));
                timeOnly = (timeOnly - System.TimeSpan.FromDays(days));
                this.timeForIncompleteField = (System.DateTime.MinValue + timeOnly);
                if((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if(negativeTime) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TimeForIncomplete")]
        public string TimeForIncompleteForXmlSerialiser {
            get {
                if((this.timeForIncompleteFieldSpecified == false)) {
                    return null;
                }
                return this.timeForIncompleteField.TimeOfDay.ToString();
            }
            set {
                string xmlTemp = value;
                if(((xmlTemp != null) 
                            && (0 <= xmlTemp.IndexOf("+")))) {
                    xmlTemp = xmlTemp.Substring(0, (xmlTemp.IndexOf("+")));
                }
                this.timeForIncompleteFieldSpecified = (string.IsNullOrEmpty(xmlTemp) == false);
                if((string.IsNullOrEmpty(xmlTemp) == false)) {
                    this.timeForIncompleteField = (System.DateTime.MinValue + System.TimeSpan.Parse(xmlTemp));
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoteForIncomplete {
            get {
                return this.noteForIncompleteField;
            }
            set {
                this.noteForIncompleteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool InstantFailForInvalidPunch {
            get {
                return this.instantFailForInvalidPunchField;
            }
            set {
                this.instantFailForInvalidPunchField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RequireControlSetFinishControl {
            get {
                return this.requireControlSetFinishControlField;
            }
            set {
                this.requireControlSetFinishControlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoteForNoControlSetFinish {
            get {
                return this.noteForNoControlSetFinishField;
            }
            set {
                this.noteForNoControlSetFinishField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoteForAlreadyFinished {
            get {
                return this.noteForAlreadyFinishedField;
            }
            set {
                this.noteForAlreadyFinishedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ControlSet {
        
        private ControlSetControl[] controlSetControlField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private string noteField;
        
        [System.Xml.Serialization.XmlElementAttribute("ControlSetControl")]
        public ControlSetControl[] ControlSetControl {
            get {
                return this.controlSetControlField;
            }
            set {
                this.controlSetControlField = value;
            }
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
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ControlSetControl {
        
        private string typeField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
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
    public class RunningOutOfTimeSettings {
        
        private RunningOutOfTimeSettingsBonusIsTimeSurvived bonusIsTimeSurvivedField;
        
        private RunningOutOfTimePointsLevels runningOutOfTimePointsLevelsField;
        
        private System.DateTime defaultOpeningTimeField;
        
        private bool defaultOpeningTimeFieldSpecified;
        
        private string manualValueFieldForOpeningTimeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RunningOutOfTimeSettingsBonusIsTimeSurvived BonusIsTimeSurvived {
            get {
                return this.bonusIsTimeSurvivedField;
            }
            set {
                this.bonusIsTimeSurvivedField = value;
            }
        }
        
        public RunningOutOfTimePointsLevels RunningOutOfTimePointsLevels {
            get {
                return this.runningOutOfTimePointsLevelsField;
            }
            set {
                this.runningOutOfTimePointsLevelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> DefaultOpeningTime {
            get {
                if((this.defaultOpeningTimeFieldSpecified == false)) {
                    return null;
                }
                return this.defaultOpeningTimeField.TimeOfDay;
            }
            set {
                this.defaultOpeningTimeFieldSpecified = (value.HasValue == true);
                if((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan timeOnly = value.Value;
                bool negativeTime = false;
                if((timeOnly < System.TimeSpan.Zero)) {
                    timeOnly = -timeOnly;
                    negativeTime = true;
                }
                int days = ((int)(System.Math.Floor(timeOnly.TotalDays)));
                timeOnly = (timeOnly - System.TimeSpan.FromDays(days));
                this.defaultOpeningTimeField = (System.DateTime.MinValue + timeOnly);
                if((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if(negativeTime) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("DefaultOpeningTime")]
        public string DefaultOpeningTimeForXmlSerialiser {
            get {
                if((this.defaultOpeningTimeFieldSpecified == false)) {
                    return null;
                }
                return this.defaultOpeningTimeField.TimeOfDay.ToString();
            }
            set {
                string xmlTemp = value;
                if(((xmlTemp != null) 
                            && (0 <= xmlTemp.IndexOf("+")))) {
                    xmlTemp = xmlTemp.Substring(0, (xmlTemp.IndexOf("+")));
                }
                this.defaultOpeningTimeFieldSpecified = (string.IsNullOrEmpty(xmlTemp) == false);
                if((string.IsNullOrEmpty(xmlTemp) == false)) {
                    this.defaultOpeningTimeField = (System.DateTime.MinValue + System.TimeSpan.Parse(xmlTemp));
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueFieldForOpeningTime {
            get {
                return this.manualValueFieldForOpeningTimeField;
            }
            set {
                this.manualValueFieldForOpeningTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RunningOutOfTimeSettingsBonusIsTimeSurvived {
        
        private bool maxBonusIsTimeLimitField;
        
        private bool zeroBonusForNonScoreField;
        
        public RunningOutOfTimeSettingsBonusIsTimeSurvived() {
            this.maxBonusIsTimeLimitField = true;
            this.zeroBonusForNonScoreField = true;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool MaxBonusIsTimeLimit {
            get {
                return this.maxBonusIsTimeLimitField;
            }
            set {
                this.maxBonusIsTimeLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ZeroBonusForNonScore {
            get {
                return this.zeroBonusForNonScoreField;
            }
            set {
                this.zeroBonusForNonScoreField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RunningOutOfTimePointsLevels {
        
        private RunningOutOfTimePointsLevelsLevel[] levelField;
        
        private int pointsSetNumberField;

        public RunningOutOfTimePointsLevels()
        {
            pointsSetNumberField = 0;
        }

        [System.Xml.Serialization.XmlElementAttribute("Level", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RunningOutOfTimePointsLevelsLevel[] Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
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
    public class RunningOutOfTimePointsLevelsLevel {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private RunningOutOfTimePointsLevelsLevelDecliningBonusTime decliningBonusTimeField;
        
        private string nameField;
        
        private int accumPointsField;
        
        private System.DateTime timeExtendField;
        
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RunningOutOfTimePointsLevelsLevelDecliningBonusTime DecliningBonusTime {
            get {
                return this.decliningBonusTimeField;
            }
            set {
                this.decliningBonusTimeField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AccumPoints {
            get {
                return this.accumPointsField;
            }
            set {
                this.accumPointsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan TimeExtend {
            get {
                return this.timeExtendField.TimeOfDay;
            }
            set {
                System.TimeSpan timeOnly = value;
                bool negativeTime = false;
                if((timeOnly < System.TimeSpan.Zero)) {
                    timeOnly = -timeOnly;
                    negativeTime = true;
                }
                int days = ((int)(System.Math.Floor(timeOnly.TotalDays)));
                timeOnly = (timeOnly - System.TimeSpan.FromDays(days));
                this.timeExtendField = (System.DateTime.MinValue + timeOnly);
                if((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if(negativeTime) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("TimeExtend")]
        public string TimeExtendForXmlSerialiser {
            get {
                return this.timeExtendField.TimeOfDay.ToString();
            }
            set {
                string xmlTemp = value;
                if(((xmlTemp != null) 
                            && (0 <= xmlTemp.IndexOf("+")))) {
                    xmlTemp = xmlTemp.Substring(0, (xmlTemp.IndexOf("+")));
                }
                this.timeExtendField = (System.DateTime.MinValue + System.TimeSpan.Parse(xmlTemp));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RunningOutOfTimePointsLevelsLevelDecliningBonusTime {
        
        private System.DateTime fullBonusField;
        
        private System.DateTime fullBonusAtField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan FullBonus {
            get {
                return this.fullBonusField.TimeOfDay;
            }
            set {
                System.TimeSpan timeOnly = value;
                bool negativeTime = false;
                if((timeOnly < System.TimeSpan.Zero)) {
                    timeOnly = -timeOnly;
                    negativeTime = true;
                }
                int days = ((int)(System.Math.Floor(timeOnly.TotalDays)));
                timeOnly = (timeOnly - System.TimeSpan.FromDays(days));
                this.fullBonusField = (System.DateTime.MinValue + timeOnly);
                if((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if(negativeTime) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FullBonus")]
        public string FullBonusForXmlSerialiser {
            get {
                return this.fullBonusField.TimeOfDay.ToString();
            }
            set {
                string xmlTemp = value;
                if(((xmlTemp != null) 
                            && (0 <= xmlTemp.IndexOf("+")))) {
                    xmlTemp = xmlTemp.Substring(0, (xmlTemp.IndexOf("+")));
                }
                this.fullBonusField = (System.DateTime.MinValue + System.TimeSpan.Parse(xmlTemp));
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan FullBonusAt {
            get {
                return this.fullBonusAtField.TimeOfDay;
            }
            set {
                System.TimeSpan timeOnly = value;
                bool negativeTime = false;
                if((timeOnly < System.TimeSpan.Zero)) {
                    timeOnly = -timeOnly;
                    negativeTime = true;
                }
                int days = ((int)(System.Math.Floor(timeOnly.TotalDays)));
                timeOnly = (timeOnly - System.TimeSpan.FromDays(days));
                this.fullBonusAtField = (System.DateTime.MinValue + timeOnly);
                if((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if(negativeTime) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("FullBonusAt")]
        public string FullBonusAtForXmlSerialiser {
            get {
                return this.fullBonusAtField.TimeOfDay.ToString();
            }
            set {
                string xmlTemp = value;
                if(((xmlTemp != null) 
                            && (0 <= xmlTemp.IndexOf("+")))) {
                    xmlTemp = xmlTemp.Substring(0, (xmlTemp.IndexOf("+")));
                }
                this.fullBonusAtField = (System.DateTime.MinValue + System.TimeSpan.Parse(xmlTemp));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class AlarmSettings {
        
        private AlarmTime[] alarmTimeField;
        
        private string notResetLegendField;
        
        [System.Xml.Serialization.XmlElementAttribute("AlarmTime")]
        public AlarmTime[] AlarmTime {
            get {
                return this.alarmTimeField;
            }
            set {
                this.alarmTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NotResetLegend {
            get {
                return this.notResetLegendField;
            }
            set {
                this.notResetLegendField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class AlarmTime {
        
        private System.DateTime timeField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField.TimeOfDay;
            }
            set {
                System.TimeSpan timeOnly = value;
                bool negativeTime = false;
                if((timeOnly < System.TimeSpan.Zero)) {
                    timeOnly = -timeOnly;
                    negativeTime = true;
                }
                int days = ((int)(System.Math.Floor(timeOnly.TotalDays)));
                timeOnly = (timeOnly - System.TimeSpan.FromDays(days));
                this.timeField = (System.DateTime.MinValue + timeOnly);
                if((days > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if(negativeTime) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.TimeOfDay.ToString();
            }
            set {
                string xmlTemp = value;
                if(((xmlTemp != null) 
                            && (0 <= xmlTemp.IndexOf("+")))) {
                    xmlTemp = xmlTemp.Substring(0, (xmlTemp.IndexOf("+")));
                }
                this.timeField = (System.DateTime.MinValue + System.TimeSpan.Parse(xmlTemp));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class MapSettings {
        
        private bool countInvalidVisitsField;
        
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
}
