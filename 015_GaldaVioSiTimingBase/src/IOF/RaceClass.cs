namespace GaldaVio.SiTimingBase.IOF {
    using System;
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class RaceClass {
        
        private string[] punchingSystemField;
        
        private Fee[] teamFeeField;
        
        private Fee[] feeField;
        
        private System.DateTime firstStartField;
        
        private bool firstStartFieldSpecified;
        
        private RaceClassStatus statusField;
        
        private bool statusFieldSpecified;
        
        private SimpleCourse[] courseField;
        
        private Control[] onlineControlField;
        
        private Extensions extensionsField;
        
        private string raceNumberField;
        
        private string maxNumberOfCompetitorsField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("PunchingSystem")]
        public string[] PunchingSystem {
            get {
                return this.punchingSystemField;
            }
            set {
                this.punchingSystemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TeamFee")]
        public Fee[] TeamFee {
            get {
                return this.teamFeeField;
            }
            set {
                this.teamFeeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Fee")]
        public Fee[] Fee {
            get {
                return this.feeField;
            }
            set {
                this.feeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> FirstStart {
            get {
                if (this.firstStartFieldSpecified) {
                    return new System.Nullable<System.DateTime>(this.firstStartField);
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                if (value.HasValue) {
                    this.firstStartField = value.Value;
                    this.firstStartFieldSpecified = true;
                }
                else {
                    this.firstStartFieldSpecified = false;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("FirstStart")]
        public System.DateTime FirstStartForXmlSerialiser {
            get {
                return this.firstStartField;
            }
            set {
                this.firstStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstStartForXmlSerialiserSpecified {
            get {
                return this.firstStartFieldSpecified;
            }
            set {
                this.firstStartFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<RaceClassStatus> Status {
            get {
                if (this.statusFieldSpecified) {
                    return new System.Nullable<RaceClassStatus>(this.statusField);
                }
                else {
                    return new System.Nullable<RaceClassStatus>();
                }
            }
            set {
                if (value.HasValue) {
                    this.statusField = value.Value;
                    this.statusFieldSpecified = true;
                }
                else {
                    this.statusFieldSpecified = false;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Status")]
        public RaceClassStatus StatusForXmlSerialiser {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StatusForXmlSerialiserSpecified {
            get {
                return this.statusFieldSpecified;
            }
            set {
                this.statusFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Course")]
        public SimpleCourse[] Course {
            get {
                return this.courseField;
            }
            set {
                this.courseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OnlineControl")]
        public Control[] OnlineControl {
            get {
                return this.onlineControlField;
            }
            set {
                this.onlineControlField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxNumberOfCompetitors {
            get {
                return this.maxNumberOfCompetitorsField;
            }
            set {
                this.maxNumberOfCompetitorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime {
            get {
                if (this.modifyTimeFieldSpecified) {
                    return new System.Nullable<System.DateTime>(this.modifyTimeField);
                }
                else {
                    return new System.Nullable<System.DateTime>();
                }
            }
            set {
                if (value.HasValue) {
                    this.modifyTimeField = value.Value;
                    this.modifyTimeFieldSpecified = true;
                }
                else {
                    this.modifyTimeFieldSpecified = false;
                }
            }
        }

        [System.Xml.Serialization.XmlAttribute("modifyTime")]
        public System.DateTime modifyTimeForXmlSerialiser {
            get {
                return this.modifyTimeField;
            }
            set {
                this.modifyTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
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
