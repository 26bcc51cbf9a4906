namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Control {
        
        private ControlSettings controlSettingsField;
        
        private string codeField;
        
        private string descriptionField;
        
        private ControlNumberHint controlNumberHintField;
        
        private System.DateTime punchWindowField;

        private bool punchWindowFieldSpecified;

        private int numberToPunchField;
        
        private string labelField;
        
        private string threeLetterWordField;
        
        private int numberStationsField;
        
        private string stationFittingNotesField;
        
        private bool controlTypeOverrideIsMandatoryLinearField;

        private bool controlTypeOverrideIsMandatoryLinearFieldSpecified;

        public Control() {
            this.numberToPunchField = 1;
            this.numberStationsField = 1;
        }
        
        public ControlSettings ControlSettings {
            get {
                return this.controlSettingsField;
            }
            set {
                this.controlSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ControlNumberHint ControlNumberHint {
            get {
                return this.controlNumberHintField;
            }
            set {
                this.controlNumberHintField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan? PunchWindow {
            get {
                if (!punchWindowFieldSpecified) return null;
                return punchWindowField.TimeOfDay;
            }
            set {
                punchWindowFieldSpecified = value.HasValue;
                if (!value.HasValue) return;
                var v = value.Value;
                var neg = false;
                if (v < System.TimeSpan.Zero) {
                    v = -v;
                    neg = true;
                }
                int days = (int)System.Math.Floor(v.TotalDays);
                v = v - System.TimeSpan.FromDays(days);
                punchWindowField = System.DateTime.MinValue + v;

                if (days > 0)
                {
                    throw new System.NotSupportedException("Times > 24hrs not allowed here.");
                }
                else if (neg)
                {
                    throw new System.NotSupportedException("Negative times not allowed here.");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PunchWindow")]
        public string PunchWindowForXmlSerialiser {
            get {
                if (!punchWindowFieldSpecified) return null;
                return punchWindowField.TimeOfDay.ToString();
            }
            set {
                string v = value;
                if (!string.IsNullOrEmpty(v))
                {
                    if (v.Contains("+")) v = v.Substring(0, v.IndexOf("+"));
                }
                punchWindowFieldSpecified = !string.IsNullOrEmpty(v);
                if (!string.IsNullOrEmpty(v)) punchWindowField = System.DateTime.MinValue + System.TimeSpan.Parse(v);
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int NumberToPunch {
            get {
                return this.numberToPunchField;
            }
            set {
                this.numberToPunchField = value;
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
        public string ThreeLetterWord {
            get {
                return this.threeLetterWordField;
            }
            set {
                this.threeLetterWordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int NumberStations {
            get {
                return this.numberStationsField;
            }
            set {
                this.numberStationsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StationFittingNotes {
            get {
                return this.stationFittingNotesField;
            }
            set {
                this.stationFittingNotesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool? ControlTypeOverrideIsMandatoryLinear {
            get {
                if (!this.ControlTypeOverrideIsMandatoryLinearForXmlSerialiserSpecified) return null;
                return this.ControlTypeOverrideIsMandatoryLinearForXmlSerialiser;
            }
            set {
                if (!value.HasValue) {
                    ControlTypeOverrideIsMandatoryLinearForXmlSerialiserSpecified = false;
                    return;
                }
                this.ControlTypeOverrideIsMandatoryLinearForXmlSerialiser = value.Value;
                ControlTypeOverrideIsMandatoryLinearForXmlSerialiserSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ControlTypeOverrideIsMandatoryLinear")]
        public bool ControlTypeOverrideIsMandatoryLinearForXmlSerialiser {
            get {
                return this.controlTypeOverrideIsMandatoryLinearField;
            }
            set {
                this.controlTypeOverrideIsMandatoryLinearField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ControlTypeOverrideIsMandatoryLinearForXmlSerialiserSpecified {
            get {
                return this.controlTypeOverrideIsMandatoryLinearFieldSpecified;
            }
            set {
                this.controlTypeOverrideIsMandatoryLinearFieldSpecified = value;
            }
        }
    }
}
