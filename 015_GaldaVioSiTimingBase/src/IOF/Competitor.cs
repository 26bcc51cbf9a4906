using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace GaldaVio.SiTimingBase.IOF
{
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Competitor {
        
        private Person personField;
        
        private Organisation[] organisationField;
        
        private ControlCard[] controlCardField;
        
        private Class[] classField;
        
        private Score[] scoreField;
        
        private Extensions extensionsField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        public Person Person {
            get {
                return this.personField;
            }
            set {
                this.personField = value;
            }
        }
        
        [XmlElementAttribute("Organisation")]
        public Organisation[] Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        [XmlElementAttribute("ControlCard")]
        public ControlCard[] ControlCard {
            get {
                return this.controlCardField;
            }
            set {
                this.controlCardField = value;
            }
        }
        
        [XmlElementAttribute("Class")]
        public Class[] Class {
            get {
                return this.classField;
            }
            set {
                this.classField = value;
            }
        }
        
        [XmlElementAttribute("Score")]
        public Score[] Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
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
