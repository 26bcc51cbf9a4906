namespace GaldaVio.SiTimingBase.CustomFieldsConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CustomFieldEventDocument {
        
        private CustomFieldEvent[] customFieldEventField;
        
        [System.Xml.Serialization.XmlElementAttribute("CustomFieldEvent")]
        public CustomFieldEvent[] CustomFieldEvent {
            get {
                return this.customFieldEventField;
            }
            set {
                this.customFieldEventField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CustomFieldEvent {
        
        private string customFieldNameField;
        
        private string[] customFieldValueField;
        
        private Visibility visibilityField;
        
        public string CustomFieldName {
            get {
                return this.customFieldNameField;
            }
            set {
                this.customFieldNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomFieldValue")]
        public string[] CustomFieldValue {
            get {
                return this.customFieldValueField;
            }
            set {
                this.customFieldValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Visibility Visibility {
            get {
                return this.visibilityField;
            }
            set {
                this.visibilityField = value;
            }
        }
    }
}
