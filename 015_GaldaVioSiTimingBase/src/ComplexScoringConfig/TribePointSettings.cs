namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class TribePointSettings {
        
        private object itemField;
        
        private RankingBonusTime rankingBonusTimeField;
        
        private string tribeCustomFieldNameField;
        
        private bool bonusPerDipField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AverageDipCountPerTeam", typeof(TribePointSettingsAverageDipCountPerTeam), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("AverageTimes", typeof(TribePointSettingsAverageTimes), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        public RankingBonusTime RankingBonusTime {
            get {
                return this.rankingBonusTimeField;
            }
            set {
                this.rankingBonusTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TribeCustomFieldName {
            get {
                return this.tribeCustomFieldNameField;
            }
            set {
                this.tribeCustomFieldNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool BonusPerDip {
            get {
                return this.bonusPerDipField;
            }
            set {
                this.bonusPerDipField = value;
            }
        }
    }
}
