namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Event {
        
        private Id idField;
        
        private string nameField;
        
        private DateAndOptionalTime startTimeField;
        
        private DateAndOptionalTime endTimeField;
        
        private EventStatus statusField;
        
        private bool statusFieldSpecified;
        
        private EventClassification classificationField;
        
        private bool classificationFieldSpecified;
        
        private EventForm[] formField;
        
        private Organisation[] organiserField;
        
        private Role[] officialField;
        
        private Class[] classField;
        
        private Race[] raceField;
        
        private EntryReceiver entryReceiverField;
        
        private Service[] serviceField;
        
        private Account[] accountField;
        
        private EventURL[] uRLField;
        
        private InformationItem[] informationField;
        
        private Schedule[] scheduleField;
        
        private InformationItem[] newsField;
        
        private Extensions extensionsField;
        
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
        
        [System.Xml.Serialization.XmlElementAttribute("Form")]
        public EventForm[] Form {
            get {
                return this.formField;
            }
            set {
                this.formField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute("Class")]
        public Class[] Class {
            get {
                return this.classField;
            }
            set {
                this.classField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Race")]
        public Race[] Race {
            get {
                return this.raceField;
            }
            set {
                this.raceField = value;
            }
        }
        
        public EntryReceiver EntryReceiver {
            get {
                return this.entryReceiverField;
            }
            set {
                this.entryReceiverField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute("Account")]
        public Account[] Account {
            get {
                return this.accountField;
            }
            set {
                this.accountField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute("Information")]
        public InformationItem[] Information {
            get {
                return this.informationField;
            }
            set {
                this.informationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Schedule")]
        public Schedule[] Schedule {
            get {
                return this.scheduleField;
            }
            set {
                this.scheduleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("News")]
        public InformationItem[] News {
            get {
                return this.newsField;
            }
            set {
                this.newsField = value;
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
