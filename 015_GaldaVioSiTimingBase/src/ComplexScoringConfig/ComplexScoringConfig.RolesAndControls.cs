namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RoleSelection {
        
        private Role roleField;
        
        private bool punchInvalidIfRoleSelectionInvalidField;
        
        public RoleSelection() {
            this.punchInvalidIfRoleSelectionInvalidField = false;
        }
        
        /// <remarks/>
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
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool PunchInvalidIfRoleSelectionInvalid {
            get {
                return this.punchInvalidIfRoleSelectionInvalidField;
            }
            set {
                this.punchInvalidIfRoleSelectionInvalidField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RoleRequired {
        
        private Role[] roleField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private OpenBand openBandField;
        
        private string errorField;
        
        private int numberField;
        
        private bool numberFieldSpecified;
        
        private bool punchInvalidField;
        
        public RoleRequired() {
            this.punchInvalidField = true;
        }
        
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
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
        /// <remarks/>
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
        public string Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Number {
            get {
                if ((this.NumberForXmlSerialiserSpecified == false)) {
                    return new System.Nullable<int>();
                }
                return new System.Nullable<int>(this.NumberForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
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
        
        /// <remarks/>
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RoleProhibited {
        
        private Role[] roleField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private string errorField;
        
        private bool punchInvalidField;
        
        public RoleProhibited() {
            this.punchInvalidField = true;
        }
        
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
        public string Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        /// <remarks/>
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RoleNotSelectedPenalty {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private string noteField;
        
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
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class StartControl {
        
        private StartControlAllocatedTimeComparison allocatedTimeComparisonField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public StartControlAllocatedTimeComparison AllocatedTimeComparison {
            get {
                return this.allocatedTimeComparisonField;
            }
            set {
                this.allocatedTimeComparisonField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class StartControlAllocatedTimeComparison {
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private string descriptionField;
        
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
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class FinishControl {
        
        private RankingTime rankingTimeField;
        
        private TimeLimitBonusOrPenalty[] timeLimitBonusOrPenaltyField;
        
        private FinishControlEstimate estimateField;
        
        private FinishControlPrePointRequiredFinishEarly prePointRequiredFinishEarlyField;
        
        private System.DateTime minTimeField;
        
        private bool minTimeFieldSpecified;
        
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
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FinishControlEstimate Estimate {
            get {
                return this.estimateField;
            }
            set {
                this.estimateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FinishControlPrePointRequiredFinishEarly PrePointRequiredFinishEarly {
            get {
                return this.prePointRequiredFinishEarlyField;
            }
            set {
                this.prePointRequiredFinishEarlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> MinTime {
            get {
                if ((this.minTimeFieldSpecified == false)) {
                    return new System.Nullable<System.TimeSpan>();
                }
                System.TimeSpan value = this.minTimeField.TimeOfDay;
                return new System.Nullable<System.TimeSpan>(value);
            }
            set {
                this.minTimeFieldSpecified = (value.HasValue == true);
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan t = value.Value;
                bool isnegative = false;
                if ((t < System.TimeSpan.Zero)) {
                    t = -t;
                    isnegative = true;
                }
                int numberOfDays = ((int)(System.Math.Floor(t.TotalDays)));
                t = (t - System.TimeSpan.FromDays(((double)(numberOfDays))));
                this.minTimeField = (System.DateTime.MinValue + t);
                if ((numberOfDays > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isnegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MinTime")]
        public string MinTimeForXmlSerialiser {
            get {
                if ((this.minTimeFieldSpecified == false)) {
                    return null;
                }
                return this.minTimeField.TimeOfDay.ToString();
            }
            set {
                string inputVal = value;
                if (((string.IsNullOrEmpty(inputVal) == false) 
                            && (inputVal.Contains("+") == true))) {
                    inputVal = inputVal.Substring(0, inputVal.IndexOf("+"));
                }
                this.minTimeFieldSpecified = (string.IsNullOrEmpty(inputVal) == false);
                if ((string.IsNullOrEmpty(inputVal) == false)) {
                    this.minTimeField = (System.DateTime.MinValue 
                                + System.TimeSpan.Parse(inputVal));
                }
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FinishControlEstimate {
        
        private FinishControlEstimateNoEstimate noEstimateField;
        
        private string manualValueForEstimateField;
        
        private double percentageOverEstimateAddedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FinishControlEstimateNoEstimate NoEstimate {
            get {
                return this.noEstimateField;
            }
            set {
                this.noEstimateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ManualValueForEstimate {
            get {
                return this.manualValueForEstimateField;
            }
            set {
                this.manualValueForEstimateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double PercentageOverEstimateAdded {
            get {
                return this.percentageOverEstimateAddedField;
            }
            set {
                this.percentageOverEstimateAddedField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FinishControlEstimateNoEstimate {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private System.DateTime finishTimeField;
        
        private bool finishTimeFieldSpecified;
        
        private System.DateTime defaultEstimateField;
        
        private bool defaultEstimateFieldSpecified;
        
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
        public System.Nullable<System.TimeSpan> FinishTime {
            get {
                if ((this.finishTimeFieldSpecified == false)) {
                    return new System.Nullable<System.TimeSpan>();
                }
                System.TimeSpan value = this.finishTimeField.TimeOfDay;
                return new System.Nullable<System.TimeSpan>(value);
            }
            set {
                this.finishTimeFieldSpecified = (value.HasValue == true);
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan t = value.Value;
                bool isnegative = false;
                if ((t < System.TimeSpan.Zero)) {
                    t = -t;
                    isnegative = true;
                }
                int numberOfDays = ((int)(System.Math.Floor(t.TotalDays)));
                t = (t - System.TimeSpan.FromDays(((double)(numberOfDays))));
                this.finishTimeField = (System.DateTime.MinValue + t);
                if ((numberOfDays > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isnegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FinishTime")]
        public string FinishTimeForXmlSerialiser {
            get {
                if ((this.finishTimeFieldSpecified == false)) {
                    return null;
                }
                return this.finishTimeField.TimeOfDay.ToString();
            }
            set {
                string inputVal = value;
                if (((string.IsNullOrEmpty(inputVal) == false) 
                            && (inputVal.Contains("+") == true))) {
                    inputVal = inputVal.Substring(0, inputVal.IndexOf("+"));
                }
                this.finishTimeFieldSpecified = (string.IsNullOrEmpty(inputVal) == false);
                if ((string.IsNullOrEmpty(inputVal) == false)) {
                    this.finishTimeField = (System.DateTime.MinValue + System.TimeSpan.Parse(inputVal));
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> DefaultEstimate {
            get {
                if ((this.defaultEstimateFieldSpecified == false)) {
                    return new System.Nullable<System.TimeSpan>();
                }
                System.TimeSpan value = this.defaultEstimateField.TimeOfDay;
                return new System.Nullable<System.TimeSpan>(value);
            }
            set {
                this.defaultEstimateFieldSpecified = (value.HasValue == true);
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan t = value.Value;
                bool isnegative = false;
                if ((t < System.TimeSpan.Zero)) {
                    t = -t;
                    isnegative = true;
                }
                int numberOfDays = ((int)(System.Math.Floor(t.TotalDays)));
                t = (t - System.TimeSpan.FromDays(((double)(numberOfDays))));
                this.defaultEstimateField = (System.DateTime.MinValue + t);
                if ((numberOfDays > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isnegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("DefaultEstimate")]
        public string DefaultEstimateForXmlSerialiser {
            get {
                if ((this.defaultEstimateFieldSpecified == false)) {
                    return null;
                }
                return this.defaultEstimateField.TimeOfDay.ToString();
            }
            set {
                string inputVal = value;
                if (((string.IsNullOrEmpty(inputVal) == false) 
                            && (inputVal.Contains("+") == true))) {
                    inputVal = inputVal.Substring(0, inputVal.IndexOf("+"));
                }
                this.defaultEstimateFieldSpecified = (string.IsNullOrEmpty(inputVal) == false);
                if ((string.IsNullOrEmpty(inputVal) == false)) {
                    this.defaultEstimateField = (System.DateTime.MinValue 
                                + System.TimeSpan.Parse(inputVal));
                }
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FinishControlPrePointRequiredFinishEarly {
        
        private PrePointRequired[] prePointRequiredField;
        
        private System.DateTime finishBeforeField;
        
        private double finishEarlyTimeBonusMultiplierField;
        
        private System.DateTime bonusCapField;
        
        private bool bonusCapFieldSpecified;
        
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan FinishBefore {
            get {
                return this.finishBeforeField.TimeOfDay;
            }
            set {
                System.TimeSpan t = value;
                bool isnegative = false;
                if ((t < System.TimeSpan.Zero)) {
                    t = -t;
                    isnegative = true;
                }
                int numberOfDays = ((int)(System.Math.Floor(t.TotalDays)));
                t = (t - System.TimeSpan.FromDays(((double)(numberOfDays))));
                this.finishBeforeField = (System.DateTime.MinValue + t);
                if ((numberOfDays > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isnegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FinishBefore")]
        public string FinishBeforeForXmlSerialiser {
            get {
                return this.finishBeforeField.TimeOfDay.ToString();
            }
            set {
                string inputVal = value;
                if (((string.IsNullOrEmpty(inputVal) == false) 
                            && (inputVal.Contains("+") == true))) {
                    inputVal = inputVal.Substring(0, inputVal.IndexOf("+"));
                }
                this.finishBeforeField = (System.DateTime.MinValue + System.TimeSpan.Parse(inputVal));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double FinishEarlyTimeBonusMultiplier {
            get {
                return this.finishEarlyTimeBonusMultiplierField;
            }
            set {
                this.finishEarlyTimeBonusMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> BonusCap {
            get {
                if ((this.bonusCapFieldSpecified == false)) {
                    return new System.Nullable<System.TimeSpan>();
                }
                System.TimeSpan value = this.bonusCapField.TimeOfDay;
                return new System.Nullable<System.TimeSpan>(value);
            }
            set {
                this.bonusCapFieldSpecified = (value.HasValue == true);
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan t = value.Value;
                bool isnegative = false;
                if ((t < System.TimeSpan.Zero)) {
                    t = -t;
                    isnegative = true;
                }
                int numberOfDays = ((int)(System.Math.Floor(t.TotalDays)));
                t = (t - System.TimeSpan.FromDays(((double)(numberOfDays))));
                this.bonusCapField = (System.DateTime.MinValue + t);
                if ((numberOfDays > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isnegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("BonusCap")]
        public string BonusCapForXmlSerialiser {
            get {
                if ((this.bonusCapFieldSpecified == false)) {
                    return null;
                }
                return this.bonusCapField.TimeOfDay.ToString();
            }
            set {
                string inputVal = value;
                if (((string.IsNullOrEmpty(inputVal) == false) 
                            && (inputVal.Contains("+") == true))) {
                    inputVal = inputVal.Substring(0, inputVal.IndexOf("+"));
                }
                this.bonusCapFieldSpecified = (string.IsNullOrEmpty(inputVal) == false);
                if ((string.IsNullOrEmpty(inputVal) == false)) {
                    this.bonusCapField = (System.DateTime.MinValue + System.TimeSpan.Parse(inputVal));
                }
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CustomOutputGroupControl {
        
        private string customOutputGroupField;
        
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
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CustomOutputControl {
        
        private bool numPunchedField;
        
        private bool minTimeField;
        
        private bool maxTimeField;
        
        private bool totalBonusField;
        
        private bool totalPenaltyField;
        
        private bool pointsField;
        
        private bool numTotalVisitsField;
        
        private bool numValidVisitsField;
        
        private bool minTimeOfDayField;
        
        private bool maxTimeOfDayField;
        
        private bool numValidDiscreteCardsField;
        
        private bool validVisitsYField;
        
        private string labelField;
        
        public CustomOutputControl() {
            this.numPunchedField = false;
            this.minTimeField = false;
            this.maxTimeField = false;
            this.totalBonusField = false;
            this.totalPenaltyField = false;
            this.pointsField = false;
            this.numTotalVisitsField = false;
            this.numValidVisitsField = false;
            this.minTimeOfDayField = false;
            this.maxTimeOfDayField = false;
            this.numValidDiscreteCardsField = false;
            this.validVisitsYField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NumPunched {
            get {
                return this.numPunchedField;
            }
            set {
                this.numPunchedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MinTime {
            get {
                return this.minTimeField;
            }
            set {
                this.minTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MaxTime {
            get {
                return this.maxTimeField;
            }
            set {
                this.maxTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool TotalBonus {
            get {
                return this.totalBonusField;
            }
            set {
                this.totalBonusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool TotalPenalty {
            get {
                return this.totalPenaltyField;
            }
            set {
                this.totalPenaltyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NumTotalVisits {
            get {
                return this.numTotalVisitsField;
            }
            set {
                this.numTotalVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NumValidVisits {
            get {
                return this.numValidVisitsField;
            }
            set {
                this.numValidVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MinTimeOfDay {
            get {
                return this.minTimeOfDayField;
            }
            set {
                this.minTimeOfDayField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MaxTimeOfDay {
            get {
                return this.maxTimeOfDayField;
            }
            set {
                this.maxTimeOfDayField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NumValidDiscreteCards {
            get {
                return this.numValidDiscreteCardsField;
            }
            set {
                this.numValidDiscreteCardsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ValidVisitsY {
            get {
                return this.validVisitsYField;
            }
            set {
                this.validVisitsYField = value;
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
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TimeoutStartControl {
        
        private int timeoutNumberField;
        
        public TimeoutStartControl() {
            this.timeoutNumberField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TimeoutNumber {
            get {
                return this.timeoutNumberField;
            }
            set {
                this.timeoutNumberField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TimeoutEndControl {
        
        private int timeoutNumberField;
        
        private System.DateTime timeoutLimitField;
        
        private bool timeoutLimitFieldSpecified;
        
        public TimeoutEndControl() {
            this.timeoutNumberField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TimeoutNumber {
            get {
                return this.timeoutNumberField;
            }
            set {
                this.timeoutNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.TimeSpan> TimeoutLimit {
            get {
                if ((this.timeoutLimitFieldSpecified == false)) {
                    return new System.Nullable<System.TimeSpan>();
                }
                System.TimeSpan value = this.timeoutLimitField.TimeOfDay;
                return new System.Nullable<System.TimeSpan>(value);
            }
            set {
                this.timeoutLimitFieldSpecified = (value.HasValue == true);
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan t = value.Value;
                bool isnegative = false;
                if ((t < System.TimeSpan.Zero)) {
                    t = -t;
                    isnegative = true;
                }
                int numberOfDays = ((int)(System.Math.Floor(t.TotalDays)));
                t = (t - System.TimeSpan.FromDays(((double)(numberOfDays))));
                this.timeoutLimitField = (System.DateTime.MinValue + t);
                if ((numberOfDays > 0)) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isnegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("TimeoutLimit")]
        public string TimeoutLimitForXmlSerialiser {
            get {
                if ((this.timeoutLimitFieldSpecified == false)) {
                    return null;
                }
                return this.timeoutLimitField.TimeOfDay.ToString();
            }
            set {
                string inputVal = value;
                if (((string.IsNullOrEmpty(inputVal) == false) 
                            && (inputVal.Contains("+") == true))) {
                    inputVal = inputVal.Substring(0, inputVal.IndexOf("+"));
                }
                this.timeoutLimitFieldSpecified = (string.IsNullOrEmpty(inputVal) == false);
                if ((string.IsNullOrEmpty(inputVal) == false)) {
                    this.timeoutLimitField = (System.DateTime.MinValue 
                                + System.TimeSpan.Parse(inputVal));
                }
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CompulsoryControl {
        
        private string[] appliesToCategoryField;
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private int minVisitsField;
        
        private bool missedIfFinishOverMaxField;
        
        public CompulsoryControl() {
            this.minVisitsField = 1;
            this.missedIfFinishOverMaxField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AppliesToCategory", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] AppliesToCategory {
            get {
                return this.appliesToCategoryField;
            }
            set {
                this.appliesToCategoryField = value;
            }
        }
        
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MinVisits {
            get {
                return this.minVisitsField;
            }
            set {
                this.minVisitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MissedIfFinishOverMax {
            get {
                return this.missedIfFinishOverMaxField;
            }
            set {
                this.missedIfFinishOverMaxField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class OrderControl {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private int orderField;
        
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
    }
}
