namespace GaldaVio.SiTimingBase.ControlMasterConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ControlMasterConfig {
        
        private Station[] stationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Station")]
        public Station[] Station {
            get {
                return this.stationField;
            }
            set {
                this.stationField = value;
            }
        }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "ControlMasterConfig.xsd";
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Station {
        
        private int stationModeField;
        
        private bool stationModeFieldSpecified;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GaldaVio.Base.StationMode? StationMode
        {
            get
            {
                if (!StationModeForXmlSerialiserSpecified)
                    return null;
                return (GaldaVio.Base.StationMode)StationModeForXmlSerialiser;
            }
            set
            {
                if (!value.HasValue)
                    StationModeForXmlSerialiserSpecified = false;
                else
                {
                    StationModeForXmlSerialiser = (int)value.Value;
                    StationModeForXmlSerialiserSpecified = true;
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("StationMode")]
        public int StationModeForXmlSerialiser
        {
            get {
                return this.stationModeField;
            }
            set {
                this.stationModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StationModeForXmlSerialiserSpecified
        {
            get {
                return this.stationModeFieldSpecified;
            }
            set {
                this.stationModeFieldSpecified = value;
            }
        }
        
        private int electronicCodeField;
        
        private bool electronicCodeFieldSpecified;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? ElectronicCode
        {
            get
            {
                if (!ElectronicCodeForXmlSerialiserSpecified)
                    return null;
                return ElectronicCodeForXmlSerialiser;
            }
            set
            {
                if (!value.HasValue)
                    ElectronicCodeForXmlSerialiserSpecified = false;
                else
                {
                    ElectronicCodeForXmlSerialiser = (int)value.Value;
                    ElectronicCodeForXmlSerialiserSpecified = true;
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ElectronicCode")]
        public int ElectronicCodeForXmlSerialiser
        {
            get {
                return this.electronicCodeField;
            }
            set {
                this.electronicCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ElectronicCodeForXmlSerialiserSpecified
        {
            get {
                return this.electronicCodeFieldSpecified;
            }
            set {
                this.electronicCodeFieldSpecified = value;
            }
        }
    }
}
