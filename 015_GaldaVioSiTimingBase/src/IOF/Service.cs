namespace GaldaVio.SiTimingBase.IOF {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    
    
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Service {
        
        private Id idField;
        
        private LanguageString[] nameField;
        
        private Fee[] feeField;
        
        private LanguageString[] descriptionField;
        
        private double maxNumberField;

        private bool maxNumberFieldSpecified;
        
        private double requestedNumberField;

        private bool requestedNumberFieldSpecified;
        
        private Extensions extensionsField;
        
        private string typeField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        public Id Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [XmlElementAttribute("Name")]
        public LanguageString[] Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [XmlElementAttribute("Fee")]
        public Fee[] Fee {
            get {
                return this.feeField;
            }
            set {
                this.feeField = value;
            }
        }
        
        [XmlElementAttribute("Description")]
        public LanguageString[] Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public System.Nullable<double> MaxNumber
        {
            get
            {
                if ((this.MaxNumberForXmlSerialiserSpecified == false))
                {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.MaxNumberForXmlSerialiser);
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.MaxNumberForXmlSerialiserSpecified = false;
                    return;
                }
                this.MaxNumberForXmlSerialiser = ((double)(value.Value));
                this.MaxNumberForXmlSerialiserSpecified = true;
            }
        }

        [XmlElementAttribute("MaxNumber")]
        public double MaxNumberForXmlSerialiser
        {
            get
            {
                return this.maxNumberField;
            }
            set
            {
                this.maxNumberField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool MaxNumberForXmlSerialiserSpecified
        {
            get
            {
                return this.maxNumberFieldSpecified;
            }
            set
            {
                this.maxNumberFieldSpecified = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public System.Nullable<double> RequestedNumber
        {
            get
            {
                if ((this.RequestedNumberForXmlSerialiserSpecified == false))
                {
                    return new System.Nullable<double>();
                }
                return new System.Nullable<double>(this.RequestedNumberForXmlSerialiser);
            }
            set
            {
                if ((value.HasValue == false))
                {
                    this.RequestedNumberForXmlSerialiserSpecified = false;
                    return;
                }
                this.RequestedNumberForXmlSerialiser = ((double)(value.Value));
                this.RequestedNumberForXmlSerialiserSpecified = true;
            }
        }

        [XmlElementAttribute("RequestedNumber")]
        public double RequestedNumberForXmlSerialiser
        {
            get
            {
                return this.requestedNumberField;
            }
            set
            {
                this.requestedNumberField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool RequestedNumberForXmlSerialiserSpecified
        {
            get
            {
                return this.requestedNumberFieldSpecified;
            }
            set
            {
                this.requestedNumberFieldSpecified = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime {
            get {
                if ((this.modifyTimeFieldSpecified == false)) {
                    return new System.Nullable<System.DateTime>();
                }
                return new System.Nullable<System.DateTime>(this.modifyTimeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.modifyTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.modifyTimeForXmlSerialiser = value.Value;
                this.modifyTimeForXmlSerialiserSpecified = true;
            }
        }
        
        [XmlAttributeAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser {
            get {
                return this.modifyTimeField;
            }
            set {
                this.modifyTimeField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool modifyTimeForXmlSerialiserSpecified {
            get {
                return this.modifyTimeFieldSpecified;
            }
            set {
                this.modifyTimeFieldSpecified = value;
            }
        }
    }
}
