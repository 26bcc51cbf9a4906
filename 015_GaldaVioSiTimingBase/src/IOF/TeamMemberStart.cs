namespace GaldaVio.SiTimingBase.IOF {
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class TeamMemberStart {
        
        private Id entryIdField;
        
        private Person personField;
        
        private Organisation organisationField;
        
        private TeamMemberRaceStart[] startField;
        
        private Extensions extensionsField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        public Id EntryId {
            get {
                return this.entryIdField;
            }
            set {
                this.entryIdField = value;
            }
        }
        
        public Person Person {
            get {
                return this.personField;
            }
            set {
                this.personField = value;
            }
        }
        
        public Organisation Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Start")]
        public TeamMemberRaceStart[] Start {
            get {
                return this.startField;
            }
            set {
                this.startField = value;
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
