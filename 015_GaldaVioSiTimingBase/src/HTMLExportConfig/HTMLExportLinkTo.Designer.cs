namespace GaldaVio.SiTimingBase.HTMLExportConfig {
    using System.Xml.Serialization;
    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    public class HTMLExportLinkTo : GaldaVio.Base.IHtmlLinkTo {
        
        private string nameField;
        
        private string uRLField;
        
        private bool exportField;
        
        public HTMLExportLinkTo() {
            this.exportField = true;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                if ((this.nameField == null)) {
                    return System.String.Empty;
                }
                else {
                    return this.nameField;
                }
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.nameField = null;
                }
                else {
                    this.nameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string URL {
            get {
                if ((this.uRLField == null)) {
                    return System.String.Empty;
                }
                else {
                    return this.uRLField;
                }
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.uRLField = null;
                }
                else {
                    this.uRLField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool Export {
            get {
                return this.exportField;
            }
            set {
                this.exportField = value;
            }
        }
    }
}
