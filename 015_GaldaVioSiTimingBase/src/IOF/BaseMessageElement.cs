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
    public abstract class BaseMessageElement {
        
        private string iofVersionField;
        
        private System.DateTime createTimeField;

        private bool createTimeFieldSpecified;
        
        private string creatorField;

        public BaseMessageElement()
        {
            this.iofVersionField = "3.0";
        }

        [XmlAttributeAttribute()]
        public string iofVersion {
            get {
                return this.iofVersionField;
            }
            set {
                this.iofVersionField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> createTime {
            get {
                if ((this.createTimeFieldSpecified == false)) {
                    return new System.Nullable<System.DateTime>();
                }
                return new System.Nullable<System.DateTime>(this.createTimeForXmlSerialiser);
            }
            set {
                if ((value.HasValue == false)) {
                    this.createTimeForXmlSerialiserSpecified = false;
                    return;
                }
                this.createTimeForXmlSerialiser = value.Value;
                this.createTimeForXmlSerialiserSpecified = true;
            }
        }
        
        [XmlAttributeAttribute("createTime")]
        public System.DateTime createTimeForXmlSerialiser {
            get {
                return this.createTimeField;
            }
            set {
                this.createTimeField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool createTimeForXmlSerialiserSpecified {
            get {
                return this.createTimeFieldSpecified;
            }
            set {
                this.createTimeFieldSpecified = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string creator {
            get {
                return this.creatorField;
            }
            set {
                this.creatorField = value;
            }
        }
    }
}
