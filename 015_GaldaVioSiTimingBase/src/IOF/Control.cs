namespace GaldaVio.SiTimingBase.IOF {
    using System;
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.orienteering.org/datastandard/3.0")]
    public class Control {
        
        private Id idField;
        
        private Id[] punchingUnitIdField;
        
        private LanguageString[] nameField;
        
        private GeoPosition positionField;
        
        private MapPosition mapPositionField;
        
        private Extensions extensionsField;
        
        private ControlType typeField;
        
        private System.DateTime modifyTimeField;
        
        private bool modifyTimeFieldSpecified;
        
        public Control() {
            this.typeField = ControlType.Control;
        }
        
        public Id Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PunchingUnitId")]
        public Id[] PunchingUnitId {
            get {
                return this.punchingUnitIdField;
            }
            set {
                this.punchingUnitIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public LanguageString[] Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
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
        
        public MapPosition MapPosition {
            get {
                return this.mapPositionField;
            }
            set {
                this.mapPositionField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(ControlType.Control)]
        public ControlType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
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
