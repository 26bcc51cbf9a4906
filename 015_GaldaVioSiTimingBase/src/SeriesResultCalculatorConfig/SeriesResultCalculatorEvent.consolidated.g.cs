namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SeriesResultCalculatorEvent {
        
        private int eventNumberField;
        
        private string displayNameField;
        
        private decimal scoreMultiplierField;
        
        private bool compulsoryEventField;
        
        private bool eventMustCountField;
        
        private string unitsField;
        
        private bool useCombinedEventResultField;

        public SeriesResultCalculatorEvent() {
            this.scoreMultiplierField = new decimal(1);
            this.compulsoryEventField = false;
            this.eventMustCountField = false;
            this.useCombinedEventResultField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EventNumber {
            get {
                return this.eventNumberField;
            }
            set {
                this.eventNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayName {
            get {
                if ((string.IsNullOrEmpty(this.displayNameField))) {
                    return string.Empty;
                }
                else {
                    return this.displayNameField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.displayNameField = null;
                }
                else {
                    this.displayNameField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ScoreMultiplier {
            get {
                return this.scoreMultiplierField;
            }
            set {
                this.scoreMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompulsoryEvent {
            get {
                return this.compulsoryEventField;
            }
            set {
                this.compulsoryEventField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EventMustCount {
            get {
                return this.eventMustCountField;
            }
            set {
                this.eventMustCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Units {
            get {
                if ((string.IsNullOrEmpty(this.unitsField))) {
                    return string.Empty;
                }
                else {
                    return this.unitsField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.unitsField = null;
                }
                else {
                    this.unitsField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseCombinedEventResult {
            get {
                return this.useCombinedEventResultField;
            }
            set {
                this.useCombinedEventResultField = value;
            }
        }
    }
}
