namespace GaldaVio.SiTimingBase.RelayClassConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RelayClassConfig {
        
        private RelayLegConfig[] relayLegConfigField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RelayLegConfig")]
        public RelayLegConfig[] RelayLegConfig {
            get {
                return this.relayLegConfigField;
            }
            set {
                this.relayLegConfigField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace = System.Xml.Schema.XmlSchema.InstanceNamespace)]
        public string noNamespaceSchemaLocation = "RelayClassConfig.xsd";
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RelayLegConfig {
        
        private int legNumberField;

        private int parallelField;

        private bool changeoverFirstFinisherField;

        private int colourField;

        private bool colourFieldSpecified;

        private int entryNumberField;

        private bool entryNumberFieldSpecified;
        
        public RelayLegConfig() {
            this.parallelField = ((int)(1));
            this.changeoverFirstFinisherField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LegNumber {
            get {
                return this.legNumberField;
            }
            set {
                this.legNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int Parallel {
            get {
                return this.parallelField;
            }
            set {
                this.parallelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ChangeoverFirstFinisher {
            get {
                return this.changeoverFirstFinisherField;
            }
            set {
                this.changeoverFirstFinisherField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Colour { get { return this.ColourForXmlSerialiserSpecified ? (int?)this.ColourForXmlSerialiser : null; } set { if (value.HasValue) { this.ColourForXmlSerialiser = value.Value; this.ColourForXmlSerialiserSpecified = true; } else { this.ColourForXmlSerialiserSpecified = false; } } }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Colour")]
        public int ColourForXmlSerialiser {
            get {
                return this.colourField;
            }
            set {
                this.colourField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColourForXmlSerialiserSpecified {
            get {
                return this.colourFieldSpecified;
            }
            set {
                this.colourFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? EntryNumber { get { return this.EntryNumberForXmlSerialiserSpecified ? (int?)this.EntryNumberForXmlSerialiser : null; } set { if (value.HasValue) { this.EntryNumberForXmlSerialiser = value.Value; this.EntryNumberForXmlSerialiserSpecified = true; } else { this.EntryNumberForXmlSerialiserSpecified = false; } } }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("EntryNumber")]
        public int EntryNumberForXmlSerialiser {
            get {
                return this.entryNumberField;
            }
            set {
                this.entryNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EntryNumberForXmlSerialiserSpecified {
            get {
                return this.entryNumberFieldSpecified;
            }
            set {
                this.entryNumberFieldSpecified = value;
            }
        }
    }
}
