namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SeriesResultCalculatorPercentageTimeBehind {
        
        private bool allowNegativeField;
        
        private bool mustFinishToCountAsAttendedField;
        
        private SeriesResultCalculatorPercentageTimeBehindType percentageTimeBehindTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowNegative {
            get {
                return this.allowNegativeField;
            }
            set {
                this.allowNegativeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MustFinishToCountAsAttended {
            get {
                return this.mustFinishToCountAsAttendedField;
            }
            set {
                this.mustFinishToCountAsAttendedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SeriesResultCalculatorPercentageTimeBehindType PercentageTimeBehindType {
            get {
                return this.percentageTimeBehindTypeField;
            }
            set {
                this.percentageTimeBehindTypeField = value;
            }
        }
    }
}
