namespace GaldaVio.SiTimingBase.TimeOffsetConfig {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TimeOffsetConfig {
        
        private TimeOffset[] timeOffsetField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "TimeOffsetConfig.xsd";
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeOffset")]
        public TimeOffset[] TimeOffset {
            get {
                return this.timeOffsetField;
            }
            set {
                this.timeOffsetField = value;
            }
        }
    }
}
