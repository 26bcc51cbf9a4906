namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TopTrumpSettings {
        
        private TopTrumpSettingsTopTrumpCategory[] topTrumpCategoryField;
        
        private BonusPenaltyRange[] bonusPenaltyRangeField;
        
        private TopTrumpCard[] dealerCardsField;
        
        private TopTrumpCard[] teamCardsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TopTrumpCategory", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TopTrumpSettingsTopTrumpCategory[] TopTrumpCategory {
            get {
                return this.topTrumpCategoryField;
            }
            set {
                this.topTrumpCategoryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BonusPenaltyRange")]
        public BonusPenaltyRange[] BonusPenaltyRange {
            get {
                return this.bonusPenaltyRangeField;
            }
            set {
                this.bonusPenaltyRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TopTrumpCard", IsNullable=false)]
        public TopTrumpCard[] DealerCards {
            get {
                return this.dealerCardsField;
            }
            set {
                this.dealerCardsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TopTrumpCard", IsNullable=false)]
        public TopTrumpCard[] TeamCards {
            get {
                return this.teamCardsField;
            }
            set {
                this.teamCardsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class TopTrumpSettingsTopTrumpCategory {
        
        private string nameField;
        
        private bool highestWinsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HighestWins {
            get {
                return this.highestWinsField;
            }
            set {
                this.highestWinsField = value;
            }
        }
    }
}
