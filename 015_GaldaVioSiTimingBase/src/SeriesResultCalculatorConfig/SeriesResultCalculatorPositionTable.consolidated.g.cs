namespace GaldaVio.SiTimingBase.SeriesResultCalculatorConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SeriesResultCalculatorPositionTable {
        
        private SeriesResultCalculatorPositionTablePositionScore[] positionScoreField;
        
        private PositionType positionTypeField;

        public SeriesResultCalculatorPositionTable() {
            this.positionTypeField = GaldaVio.SiTimingBase.PositionType.CourseClassPosition;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PositionScore")]
        public SeriesResultCalculatorPositionTablePositionScore[] PositionScore {
            get {
                return this.positionScoreField;
            }
            set {
                this.positionScoreField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(GaldaVio.SiTimingBase.PositionType.CourseClassPosition)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PositionType PositionType {
            get {
                return this.positionTypeField;
            }
            set {
                this.positionTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class SeriesResultCalculatorPositionTablePositionScore {
        
        private int positionField;
        
        private decimal scoreField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
    }
}
