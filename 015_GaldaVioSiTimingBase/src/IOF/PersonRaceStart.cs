namespace GaldaVio.SiTimingBase.IOF {
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class PersonRaceStart {
        
        private string bibNumberField;
        
        private System.DateTime startTimeField;
        
        private bool startTimeFieldSpecified;
        
        private SimpleCourse courseField;
        
        private ControlCard[] controlCardField;
        
        private AssignedFee[] assignedFeeField;
        
        private ServiceRequest[] serviceRequestField;
        
        private Extensions extensionsField;
        
        private string raceNumberField;
        
        public string BibNumber {
            get {
                return this.bibNumberField;
            }
            set {
                this.bibNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> StartTime {
            get {
                if (this.startTimeFieldSpecified) {
                    return new System.Nullable<System.DateTime>(this.startTimeField);
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                if (value.HasValue) {
                    this.startTimeField = value.Value;
                    this.startTimeFieldSpecified = true;
                }
                else {
                    this.startTimeFieldSpecified = false;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StartTime")]
        public System.DateTime StartTimeForXmlSerialiser {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StartTimeForXmlSerialiserSpecified {
            get {
                return this.startTimeFieldSpecified;
            }
            set {
                this.startTimeFieldSpecified = value;
            }
        }
        
        public SimpleCourse Course {
            get {
                return this.courseField;
            }
            set {
                this.courseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ControlCard")]
        public ControlCard[] ControlCard {
            get {
                return this.controlCardField;
            }
            set {
                this.controlCardField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AssignedFee")]
        public AssignedFee[] AssignedFee {
            get {
                return this.assignedFeeField;
            }
            set {
                this.assignedFeeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ServiceRequest")]
        public ServiceRequest[] ServiceRequest {
            get {
                return this.serviceRequestField;
            }
            set {
                this.serviceRequestField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string raceNumber {
            get {
                return this.raceNumberField;
            }
            set {
                this.raceNumberField = value;
            }
        }
    }
}
