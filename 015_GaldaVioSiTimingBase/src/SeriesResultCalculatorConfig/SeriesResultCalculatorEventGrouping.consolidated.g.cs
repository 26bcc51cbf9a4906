namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SeriesResultCalculatorEventGrouping {
        
        private SeriesResultCalculatorEventGroupingEvent[] eventField;
        
        private string groupNameField;
        
        private int numEventsToCountField;
        
        private int minEventsField;
        
        private bool minEventsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Event")]
        public SeriesResultCalculatorEventGroupingEvent[] Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GroupName {
            get {
                if ((string.IsNullOrEmpty(this.groupNameField))) {
                    return string.Empty;
                }
                else {
                    return this.groupNameField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.groupNameField = null;
                }
                else {
                    this.groupNameField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumEventsToCount {
            get {
                return this.numEventsToCountField;
            }
            set {
                this.numEventsToCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? MinEvents {
            get {
                if ((this.MinEventsForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.MinEventsForXmlSerialiser;
            }
            set {
                if ((value == null)) {
                    this.MinEventsForXmlSerialiserSpecified = false;
                    return;
                }
                this.MinEventsForXmlSerialiser = value.Value;
                this.MinEventsForXmlSerialiserSpecified = true;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MinEvents")]
        public int MinEventsForXmlSerialiser {
            get {
                return this.minEventsField;
            }
            set {
                this.minEventsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinEventsForXmlSerialiserSpecified {
            get {
                return this.minEventsFieldSpecified;
            }
            set {
                this.minEventsFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SeriesResultCalculatorEventGroupingEvent {
        
        private int eventNumberField;
        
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
    }
}
