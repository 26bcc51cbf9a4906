namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SeriesResultCalculatorScoreRatio {
        
        private SeriesResultCalculatorBaseScoreType baseScoreTypeField;
        
        private decimal baseScoreField;

        public SeriesResultCalculatorScoreRatio() {
            this.baseScoreField = new decimal(100);
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SeriesResultCalculatorBaseScoreType BaseScoreType {
            get {
                return this.baseScoreTypeField;
            }
            set {
                this.baseScoreTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "100")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal BaseScore {
            get {
                return this.baseScoreField;
            }
            set {
                this.baseScoreField = value;
            }
        }
    }
}
