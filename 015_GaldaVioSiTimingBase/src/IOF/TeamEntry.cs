namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class TeamEntry {
        
        private Id idField;
        
        private string nameField;
        
        private Organisation[] organisationField;
        
        private TeamEntryPerson[] teamEntryPersonField;
        
        private Class[] classField;
        
        private string[] raceField;
        
        private AssignedFee[] assignedFeeField;

        private ServiceRequest[] serviceRequestField;

        private StartTimeAllocationRequest startTimeAllocationRequestField;

        private string contactInformationField;
        
        private System.DateTime entryTimeField;
        
        private bool entryTimeFieldSpecified;
        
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
        
        [System.Xml.Serialization.XmlElementAttribute("Organisation")]
        public Organisation[] Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TeamEntryPerson")]
        public TeamEntryPerson[] TeamEntryPerson {
            get {
                return this.teamEntryPersonField;
            }
            set {
                this.teamEntryPersonField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute("Race", DataType="integer")]
        public string[] Race {
            get {
                return this.raceField;
            }
            set {
                this.raceField = value;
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

        public StartTimeAllocationRequest StartTimeAllocationRequest {
            get {
                return this.startTimeAllocationRequestField;
            }
            set {
                this.startTimeAllocationRequestField = value;
            }
        }
        
        public string ContactInformation {
            get {
                return this.contactInformationField;
            }
            set {
                this.contactInformationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> EntryTime {
            get {
                if ((this.EntryTimeForXmlSerialiserSpecified == false)) {
                    return null;
                }
                return this.EntryTimeForXmlSerialiser;
            }
            set {
                if ((value.HasValue == false)) {
                    this.EntryTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.EntryTimeForXmlSerialiser = value.Value;
                this.EntryTimeForXmlSerialiserSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EntryTime")]
        public System.DateTime EntryTimeForXmlSerialiser {
            get {
                return this.entryTimeField;
            }
            set {
                this.entryTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EntryTimeForXmlSerialiserSpecified {
            get {
                return this.entryTimeFieldSpecified;
            }
            set {
                this.entryTimeFieldSpecified = value;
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
