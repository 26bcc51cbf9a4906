using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.BibNumberTypeConfig {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class BibNumberTypeConfig {
        
        private BibNumberTypeConfigColour[] colourField;
        
        private string labelField;
        
        private bool numericField;
        
        private bool uniqueField;
        
        private bool requiredField;
        
        private bool hideForPublicField;
        
        private bool autoConvertedField;
        
        private string shortLabelField;

        [XmlAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "BibNumberTypeConfig.xsd";
        
        /// <remarks/>
        public BibNumberTypeConfig() {
            this.hideForPublicField = false;
            this.autoConvertedField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Colour")]
        public BibNumberTypeConfigColour[] Colour {
            get {
                return this.colourField;
            }
            set {
                this.colourField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                if (string.IsNullOrEmpty(this.labelField))
                {
                return string.Empty;
                }
                return this.labelField;
            }
            set {
                if (string.IsNullOrEmpty(value))
                {
                    this.labelField = null;
                }
                else
                {
                    this.labelField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Numeric {
            get {
                return this.numericField;
            }
            set {
                this.numericField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Unique {
            get {
                return this.uniqueField;
            }
            set {
                this.uniqueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Required {
            get {
                return this.requiredField;
            }
            set {
                this.requiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HideForPublic {
            get {
                return this.hideForPublicField;
            }
            set {
                this.hideForPublicField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AutoConverted {
            get {
                return this.autoConvertedField;
            }
            set {
                this.autoConvertedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ShortLabel {
            get {
                if (string.IsNullOrEmpty(this.shortLabelField))
                {
                return string.Empty;
                }
                return this.shortLabelField;
            }
            set {
                if (string.IsNullOrEmpty(value))
                {
                    this.shortLabelField = null;
                }
                else
                {
                    this.shortLabelField = value;
                }
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BibNumberTypeConfigColour {
        
        private string nameField;
        
        private int valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if (string.IsNullOrEmpty(this.nameField))
                {
                return string.Empty;
                }
                return this.nameField;
            }
            set {
                if (string.IsNullOrEmpty(value))
                {
                    this.nameField = null;
                }
                else
                {
                    this.nameField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
