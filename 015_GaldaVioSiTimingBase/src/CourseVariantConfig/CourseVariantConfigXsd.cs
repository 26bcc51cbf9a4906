namespace GaldaVio.SiTimingBase.CourseVariantConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig {
        
        private string sectionNameField;
        
        private int minimumOptionalControlsField;
        
        private System.DateTime penaltyPerMissingField;
        
        private bool penaltyPerMissingFieldSpecified;
        
        private System.DateTime bonusPerExtraField;
        
        private bool bonusPerExtraFieldSpecified;
        
        public LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig() {
            this.minimumOptionalControlsField = 0;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SectionName {
            get {
                    if (string.IsNullOrEmpty(this.sectionNameField)) {
                        return string.Empty;
                    }
                    else {
                        return this.sectionNameField;
                    }
                
        }
            set {
                    if (string.IsNullOrEmpty(value)) {
                        this.sectionNameField = null;
                    }
                    else {
                        this.sectionNameField = value;
                    }
                
        }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MinimumOptionalControls {
            get {
                return this.minimumOptionalControlsField;
            }
            set {
                this.minimumOptionalControlsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan? PenaltyPerMissing {
            get {
                if ((this.penaltyPerMissingFieldSpecified == false)) {
                    return null;
                }
                return this.penaltyPerMissingField.TimeOfDay;
            }
            set {
                this.penaltyPerMissingFieldSpecified = value.HasValue;
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan val = value.Value;
                bool isNegative = false;

                if (val < System.TimeSpan.Zero) {
                    val = -val;
                    isNegative = true;
                }
                int days = (int)System.Math.Floor(val.TotalDays);
                val = val - System.TimeSpan.FromDays(days);

                this.penaltyPerMissingField = System.DateTime.MinValue + val;

                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PenaltyPerMissing")]
        public string PenaltyPerMissingForXmlSerialiser {
            get {
                    if ((this.penaltyPerMissingFieldSpecified == false)) {
                        return null;
                    }
                    return this.penaltyPerMissingField.TimeOfDay.ToString();
                
        }
            set {
                    string toDeserialise = value;
                    // For some reason, xsd.exe adds +0:00 to the end of the time string, so cut that out
                    if (!string.IsNullOrEmpty(toDeserialise) && toDeserialise.Contains("+")) {
                        toDeserialise = toDeserialise.Substring(0, toDeserialise.IndexOf("+"));
                    }
                    this.penaltyPerMissingFieldSpecified = !string.IsNullOrEmpty(toDeserialise);
                    if (!string.IsNullOrEmpty(toDeserialise)) {
                        this.penaltyPerMissingField = System.DateTime.MinValue + System.TimeSpan.Parse(toDeserialise);
                    }
                
        }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan? BonusPerExtra {
            get {
                if ((this.bonusPerExtraFieldSpecified == false)) {
                    return null;
                }
                return this.bonusPerExtraField.TimeOfDay;
            }
            set {
                this.bonusPerExtraFieldSpecified = value.HasValue;
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan val = value.Value;
                bool isNegative = false;

                if (val < System.TimeSpan.Zero) {
                    val = -val;
                    isNegative = true;
                }
                int days = (int)System.Math.Floor(val.TotalDays);
                val = val - System.TimeSpan.FromDays(days);

                this.bonusPerExtraField = System.DateTime.MinValue + val;

                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BonusPerExtra")]
        public string BonusPerExtraForXmlSerialiser {
            get {
                    if ((this.bonusPerExtraFieldSpecified == false)) {
                        return null;
                    }
                    return this.bonusPerExtraField.TimeOfDay.ToString();
                
        }
            set {
                    string toDeserialise = value;
                    // For some reason, xsd.exe adds +0:00 to the end of the time string, so cut that out
                    if (!string.IsNullOrEmpty(toDeserialise) && toDeserialise.Contains("+")) {
                        toDeserialise = toDeserialise.Substring(0, toDeserialise.IndexOf("+"));
                    }
                    this.bonusPerExtraFieldSpecified = !string.IsNullOrEmpty(toDeserialise);
                    if (!string.IsNullOrEmpty(toDeserialise)) {
                        this.bonusPerExtraField = System.DateTime.MinValue + System.TimeSpan.Parse(toDeserialise);
                    }
                
        }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class MultiDisciplineScoreConfig {
        
        private MultiDisciplineScoreConfigDiscipline[] disciplineField;
        
        [System.Xml.Serialization.XmlElementAttribute("Discipline")]
        public MultiDisciplineScoreConfigDiscipline[] Discipline {
            get {
                return this.disciplineField;
            }
            set {
                this.disciplineField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class MultiDisciplineScoreConfigDiscipline {
        
        private MultiDisciplineScoreConfigDisciplineTimeLimit timeLimitField;
        
        private string nameField;
        
        private int minAttemptsField;
        
        private int maxAttemptsField;
        
        private int minControlsField;
        
        public MultiDisciplineScoreConfigDiscipline() {
            this.minAttemptsField = 1;
            this.maxAttemptsField = 1;
            this.minControlsField = 1;
        }
        
        public MultiDisciplineScoreConfigDisciplineTimeLimit TimeLimit {
            get {
                return this.timeLimitField;
            }
            set {
                this.timeLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                    if (string.IsNullOrEmpty(this.nameField)) {
                        return string.Empty;
                    }
                    else {
                        return this.nameField;
                    }
                
        }
            set {
                    if (string.IsNullOrEmpty(value)) {
                        this.nameField = null;
                    }
                    else {
                        this.nameField = value;
                    }
                
        }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MinAttempts {
            get {
                return this.minAttemptsField;
            }
            set {
                this.minAttemptsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MaxAttempts {
            get {
                return this.maxAttemptsField;
            }
            set {
                this.maxAttemptsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int MinControls {
            get {
                return this.minControlsField;
            }
            set {
                this.minControlsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class MultiDisciplineScoreConfigDisciplineTimeLimit {
        
        private System.DateTime timeField;
        
        private int timeDaysField;
        
        private decimal penaltyField;
        
        public MultiDisciplineScoreConfigDisciplineTimeLimit() {
            this.timeDaysField = 0;
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan Time {
            get {
                System.TimeSpan data = this.timeField.TimeOfDay;
                data += System.TimeSpan.FromDays(this.TimeDays);
                return data;
            }
            set {
                System.TimeSpan val = value;
                bool isNegative = false;

                if (val < System.TimeSpan.Zero) {
                    val = -val;
                    isNegative = true;
                }
                int days = (int)System.Math.Floor(val.TotalDays);
                val = val - System.TimeSpan.FromDays(days);

                this.timeField = System.DateTime.MinValue + val;
                this.TimeDays = days;
                if (isNegative) {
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
                    string toDeserialise = value;
                    // For some reason, xsd.exe adds +0:00 to the end of the time string, so cut that out
                    if (!string.IsNullOrEmpty(toDeserialise) && toDeserialise.Contains("+")) {
                        toDeserialise = toDeserialise.Substring(0, toDeserialise.IndexOf("+"));
                    }
                    this.timeField = System.DateTime.MinValue + System.TimeSpan.Parse(toDeserialise);
                
        }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TimeDays {
            get {
                return this.timeDaysField;
            }
            set {
                this.timeDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Penalty {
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class LapConfig {
        
        private string lapSectionNameField;
        
        private int numberLapsField;
        
        private bool numberLapsFieldSpecified;
        
        private bool fastestLapsDontIncludeFirstField;
        
        private System.DateTime minLapTimeField;
        
        private bool minLapTimeFieldSpecified;
        
        private decimal lapScoreField;
        
        public LapConfig() {
            this.fastestLapsDontIncludeFirstField = false;
            this.lapScoreField = 1M;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LapSectionName {
            get {
                    if (string.IsNullOrEmpty(this.lapSectionNameField)) {
                        return string.Empty;
                    }
                    else {
                        return this.lapSectionNameField;
                    }
                
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.lapSectionNameField = null;
                }
                else {
                    this.lapSectionNameField = value;
                }                
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public int? NumberLaps {
            get {
                if (this.NumberLapsForXmlSerialiserSpecified == false) {
                    return null;
                }
                else {
                    return this.NumberLapsForXmlSerialiser;
                }
            }
            set {
                if (value.HasValue == false) {
                    this.NumberLapsForXmlSerialiserSpecified = false;
                }
                else {
                    this.NumberLapsForXmlSerialiser = value.Value;
                    this.NumberLapsForXmlSerialiserSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("NumberLaps")]
        public int NumberLapsForXmlSerialiser {
            get {
                return this.numberLapsField;
            }
            set {
                this.numberLapsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberLapsForXmlSerialiserSpecified {
            get {
                return this.numberLapsFieldSpecified;
            }
            set {
                this.numberLapsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool FastestLapsDontIncludeFirst {
            get {
                return this.fastestLapsDontIncludeFirstField;
            }
            set {
                this.fastestLapsDontIncludeFirstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public System.TimeSpan? MinLapTime {
            get {
                if ((this.minLapTimeFieldSpecified == false)) {
                    return null;
                }
                return this.minLapTimeField.TimeOfDay;
            }
            set {
                this.minLapTimeFieldSpecified = value.HasValue;
                if ((value.HasValue == false)) {
                    return;
                }
                System.TimeSpan val = value.Value;
                bool isNegative = false;

                if (val < System.TimeSpan.Zero) {
                    val = -val;
                    isNegative = true;
                }
                int days = (int)System.Math.Floor(val.TotalDays);
                val = val - System.TimeSpan.FromDays(days);

                this.minLapTimeField = System.DateTime.MinValue + val;

                if (days > 0) {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (isNegative) {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MinLapTime")]
        public string MinLapTimeForXmlSerialiser {
            get {
                    if ((this.minLapTimeFieldSpecified == false)) {
                        return null;
                    }
                    return this.minLapTimeField.TimeOfDay.ToString();
                
            }
            set {
                    string toDeserialise = value;
                    // For some reason, xsd.exe adds +0:00 to the end of the time string, so cut that out
                    if (!string.IsNullOrEmpty(toDeserialise) && toDeserialise.Contains("+")) {
                        toDeserialise = toDeserialise.Substring(0, toDeserialise.IndexOf("+"));
                    }
                    this.minLapTimeFieldSpecified = !string.IsNullOrEmpty(toDeserialise);
                    if (!string.IsNullOrEmpty(toDeserialise)) {
                        this.minLapTimeField = System.DateTime.MinValue + System.TimeSpan.Parse(toDeserialise);
                    }
                
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1")]
        public decimal LapScore {
            get {
                return this.lapScoreField;
            }
            set {
                this.lapScoreField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class LinearWithFreeOrderSectionsConfig {
        
        private LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig[] freeOrderSectionConfigField;
        
        [System.Xml.Serialization.XmlElementAttribute("FreeOrderSectionConfig")]
        public LinearWithFreeOrderSectionsConfigFreeOrderSectionConfig[] FreeOrderSectionConfig {
            get {
                return this.freeOrderSectionConfigField;
            }
            set {
                this.freeOrderSectionConfigField = value;
            }
        }
    }
}
