namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SeriesResultCalculatorClassEligibility1 {
        
        private string letterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Letter {
            get {
                if ((string.IsNullOrEmpty(this.letterField))) {
                    return string.Empty;
                }
                else {
                    return this.letterField;
                }
            }
            set {
                if ((string.IsNullOrEmpty(value))) {
                    this.letterField = null;
                }
                else {
                    this.letterField = value;
                }
            }
        }
    }
}
