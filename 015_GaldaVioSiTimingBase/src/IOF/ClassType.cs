namespace GaldaVio.SiTimingBase.IOF {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class ClassType {
        
        private Id idField;
        
        private string nameField;
        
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
