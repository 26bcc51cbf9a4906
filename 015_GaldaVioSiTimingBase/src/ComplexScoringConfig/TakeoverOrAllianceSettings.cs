namespace GaldaVio.SiTimingBase.ComplexScoringConfig {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class TakeoverOrAllianceSettings {
        
        private TakeoverOrAllianceSettingsRegion[] regionField;
        
        private TakeoverOrAllianceSettingsTakeoverOrAllianceItem[] takeoverOrAllianceItemField;
        
        private int skillLevelToWinByField;
        
        private string allianceNameField;
        
        private string takeoverNameField;
        
        private int maxAlliancesField;
        
        private int minTakeoversToNotFailField;
        
        private string baseTakeoverSkillLabelField;
        
        private string roleLevelLabelField;
        
        private string extraSkillLabelField;
        
        private string extraTakeoverSkillLabelField;
        
        private string extraAllianceSkillLabelField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Region", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TakeoverOrAllianceSettingsRegion[] Region {
            get {
                return this.regionField;
            }
            set {
                this.regionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TakeoverOrAllianceItem", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TakeoverOrAllianceSettingsTakeoverOrAllianceItem[] TakeoverOrAllianceItem {
            get {
                return this.takeoverOrAllianceItemField;
            }
            set {
                this.takeoverOrAllianceItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SkillLevelToWinBy {
            get {
                return this.skillLevelToWinByField;
            }
            set {
                this.skillLevelToWinByField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AllianceName {
            get {
                return this.allianceNameField;
            }
            set {
                this.allianceNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TakeoverName {
            get {
                return this.takeoverNameField;
            }
            set {
                this.takeoverNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxAlliances {
            get {
                return this.maxAlliancesField;
            }
            set {
                this.maxAlliancesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinTakeoversToNotFail {
            get {
                return this.minTakeoversToNotFailField;
            }
            set {
                this.minTakeoversToNotFailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BaseTakeoverSkillLabel {
            get {
                return this.baseTakeoverSkillLabelField;
            }
            set {
                this.baseTakeoverSkillLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RoleLevelLabel {
            get {
                return this.roleLevelLabelField;
            }
            set {
                this.roleLevelLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExtraSkillLabel {
            get {
                return this.extraSkillLabelField;
            }
            set {
                this.extraSkillLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExtraTakeoverSkillLabel {
            get {
                return this.extraTakeoverSkillLabelField;
            }
            set {
                this.extraTakeoverSkillLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExtraAllianceSkillLabel {
            get {
                return this.extraAllianceSkillLabelField;
            }
            set {
                this.extraAllianceSkillLabelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class TakeoverOrAllianceSettingsRegion {
        
        private BonusPenaltyTimeOrPoints bonusPenaltyTimeOrPointsField;
        
        private string nameField;
        
        /// <remarks/>
        public BonusPenaltyTimeOrPoints BonusPenaltyTimeOrPoints {
            get {
                return this.bonusPenaltyTimeOrPointsField;
            }
            set {
                this.bonusPenaltyTimeOrPointsField = value;
            }
        }
        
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class TakeoverOrAllianceSettingsTakeoverOrAllianceItem {
        
        private int[] neighbourField;
        
        private int numberField;
        
        private string regionField;
        
        private bool possibleStartField;
        
        /// <remarks/>
        public TakeoverOrAllianceSettingsTakeoverOrAllianceItem() {
            this.possibleStartField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Neighbour", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int[] Neighbour {
            get {
                return this.neighbourField;
            }
            set {
                this.neighbourField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Region {
            get {
                return this.regionField;
            }
            set {
                this.regionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool PossibleStart {
            get {
                return this.possibleStartField;
            }
            set {
                this.possibleStartField = value;
            }
        }
    }
}
