namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Race {
        
        private string raceNumberField;
        
        private string nameField;
        
        private DateAndOptionalTime startTimeField;
        
        private DateAndOptionalTime endTimeField;
        
        private EventStatus statusField;
        
        private bool statusFieldSpecified;
        
        private EventClassification classificationField;
        
        private bool classificationFieldSpecified;
        
        private GeoPosition positionField;
        
        private RaceDiscipline[] disciplineField;
        
        private Organisation[] organiserField;
        
        private Role[] officialField;
        
        private Service[] serviceField;
        
        private EventURL[] uRLField;
        
        private Extensions extensionsField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string RaceNumber {
            get {
                return this.raceNumberField;
            }
            set {
                this.raceNumberField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public DateAndOptionalTime StartTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
        
        public DateAndOptionalTime EndTime {
            get {
                return this.endTimeField;
            }
            set {
                this.endTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<EventStatus> Status {
            get {
                if ((this.StatusForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.StatusForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.StatusForXmlSerialiserSpecified = false;
                    return;
                }
                this.StatusForXmlSerialiser = value.Value;
                this.StatusForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Status")]
        public EventStatus StatusForXmlSerialiser {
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<EventClassification> Classification {
            get {
                if ((this.ClassificationForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.ClassificationForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.ClassificationForXmlSerialiserSpecified = false;
                    return;
                }
                this.ClassificationForXmlSerialiser = value.Value;
                this.ClassificationForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Classification")]
        public EventClassification ClassificationForXmlSerialiser {
            get {
                return this.classificationField;
            }
            set {
                this.classificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClassificationForXmlSerialiserSpecified {
            get {
                return this.classificationFieldSpecified;
            }
            set {
                this.classificationFieldSpecified = value;
            }
        }
        
        public GeoPosition Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Discipline")]
        public RaceDiscipline[] Discipline {
            get {
                return this.disciplineField;
            }
            set {
                this.disciplineField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Organiser")]
        public Organisation[] Organiser {
            get {
                return this.organiserField;
            }
            set {
                this.organiserField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Official")]
        public Role[] Official {
            get {
                return this.officialField;
            }
            set {
                this.officialField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Service")]
        public Service[] Service {
            get {
                return this.serviceField;
            }
            set {
                this.serviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("URL")]
        public EventURL[] URL {
            get {
                return this.uRLField;
            }
            set {
                this.uRLField = value;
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> modifyTime {
            get {
                if ((this.modifyTimeForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.modifyTimeForXmlSerialiser;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute("modifyTime")]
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
